/* Stand-in for the native trackpad plugin: reports the gesture values last set through the setters. */

static float magnification;
static float panX;
static float panY;
static float mouseScrollY;
static int panningEnabled = 1;

void StartTrackpadPlugin(void) { panningEnabled = 1; }
void StopTrackpadPlugin(void) {}
float GetMagnificationDelta(void) { return magnification; }
float GetPanDeltaX(void) { return panningEnabled ? panX : 0; }
float GetPanDeltaY(void) { return panningEnabled ? panY : 0; }
float GetMouseScrollDeltaY(void) { return mouseScrollY; }
void SetTrackpadPanningEnabled(int enabled) { panningEnabled = enabled; }

/* What the Player (or a test) plays on the device */
void SetMagnificationDelta(float value) { magnification = value; }
void SetPanDelta(float x, float y) { panX = x; panY = y; }
void SetMouseScrollDeltaY(float value) { mouseScrollY = value; }
