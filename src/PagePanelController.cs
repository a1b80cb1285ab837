using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System.IO;

/// <summary>
/// PagePanel 프리팹에 붙어서 다음을 관리합니다.
/// - xyzButtons 클릭 시 어떤 버튼(인덱스)이 눌렸는지 저장
/// - gif 이미지 교체
/// - windowVideoPlayer, trackpadVideoPlayer를 동적으로 세팅
/// - Trackpad 영상 없을 땐 trackpadImage / trackpadRawImage 전환
/// </summary>
public class PagePanelController : MonoBehaviour
{
    [Header("버튼 상태 Sprite")]
    public Sprite[] buttonStatus; // [0]=기본, [1]=선택된 상태
    
    [Header("x,y,z 버튼들")]
    public Button[] xyzButtons;

    [Header("gif 이미지를 표시할 Image 컴포넌트")]
    public Image gif;

    [Header("Trackpad 영상이 없을 때 스틸 이미지")]
    public Image trackpadImage;

    [Header("xyzButtons 순서대로 from_N.gif 할당")]
    public Sprite[] gifs;

    // VideoPlayer가 트랙패드에도 있을 경우
    public RawImage trackpadRawImage;

    // ─── VideoPlayer 컴포넌트(씬에서 Am1-Window_From_X, Am1-Trackpad_From_X에 붙여두어야 함) ───
    public VideoPlayer windowVideoPlayer;
    public VideoPlayer trackpadVideoPlayer;

    [Header("스트리밍 에셋 내의 영상 파일 이름 (버튼 인덱스 순서와 동일하게)")]
    public VideoEntry[] videos;
    [System.Serializable]
    public struct VideoEntry
    {
        public string windowVideoFile;   // ex) "Am1-Window_From_X.mp4"
        public string trackpadVideoFile; // ex) "Am1-Trackpad_From_X.mp4" (없으면 null)
    }

    // 마지막에 선택된 버튼 인덱스 (필요하면 사용)
    public int lastButtonIndex = 0;

    private TutorialPanelController tutorialPanelController;
    private RenderTexture trackpadTexture;

    void Awake()
    {
        // Kept so that a video after a still picture plays into it again.
        trackpadTexture = trackpadVideoPlayer.targetTexture;
        tutorialPanelController = transform.parent.GetComponent<TutorialPanelController>();
        // Selects the first button on load, so buttonStatus, gifs and videos must each have at
        // least one entry before Awake runs.
        SetButtonStatus(0);
    }

    /// <summary>
    /// 버튼이 클릭되었을 때, 예상대로 gif 변경 + 동영상 로딩
    /// </summary>
    public void SetButtonStatus(int buttonIndex)
    {
        // All buttons are reset to the default sprite before one is marked, so exactly one shows
        // as selected.
        for (int i = 0; i < xyzButtons.Length; i++)
        {
            xyzButtons[i].image.sprite = buttonStatus[0];
        }
        
        // buttonIndex must be valid for xyzButtons, gifs and videos alike, because all three
        // arrays are indexed in parallel.
        xyzButtons[buttonIndex].image.sprite = buttonStatus[1];
        
        gif.sprite = gifs[buttonIndex];
        lastButtonIndex = buttonIndex;

        SetVideoPlayer(buttonIndex);
    }

    /// <summary>
    /// 지정한 index에 해당하는 영상 URL을 VideoPlayer에 할당하고, 준비 시간을 기다리는 함수
    /// </summary>
    public void SetVideoPlayer(int buttonIndex)
    {
        // Window(body) 동영상
        string windowVideoName = videos[buttonIndex].windowVideoFile;
        SetupPlayer(windowVideoPlayer, windowVideoName);
        StartCoroutine(PlayPrepared(windowVideoPlayer));

        // Trackpad 동영상
        string trackpadVideoName = videos[buttonIndex].trackpadVideoFile;
        // A null or empty trackpad file means the still image is shown instead of video.
        if (!string.IsNullOrEmpty(trackpadVideoName))
        {
            // Trackpad 영상이 있는 경우 RawImage만 활성화
            if (trackpadImage != null) trackpadImage.gameObject.SetActive(false);
            if (trackpadRawImage != null) trackpadRawImage.gameObject.SetActive(true);

            trackpadVideoPlayer.targetTexture = trackpadTexture;
            SetupPlayer(trackpadVideoPlayer, trackpadVideoName);
            StartCoroutine(PlayPrepared(trackpadVideoPlayer));
        }
        else
        {
            trackpadVideoPlayer.Stop();

            // Trackpad 영상이 없는 경우 → Image만 활성화
            trackpadVideoPlayer.targetTexture = null;

            if (trackpadImage != null)
            {
                trackpadImage.gameObject.SetActive(true);
                // Only runs when trackpadImage is set; trackpadRawImage is then assumed to be
                // assigned as well.
                trackpadRawImage.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 비디오 준비(Prepare) 후 isPrepared가 true가 될 때까지 기다린 뒤 Play()를 호출
    /// </summary>
    private IEnumerator PlayPrepared(VideoPlayer vp)
    {
        vp.Prepare();
        while (!vp.isPrepared)
        {
            yield return null;
        }
        // Waits one more frame after preparation before calling Play.
        yield return null; // 첫 프레임 렌더링 여유
        vp.Play();
    }

    /// <summary>
    /// VideoPlayer를 URL 소스 + RenderTexture 모드로 설정하는 공통 함수
    /// </summary>
    private void SetupPlayer(VideoPlayer vp, string filename)
    {
        // Stopping first lets the source be replaced even while a previous clip is playing.
        vp.Stop();
        vp.source = VideoSource.Url;
        vp.renderMode = VideoRenderMode.RenderTexture;
        vp.audioOutputMode = VideoAudioOutputMode.None;
        // Files are read from StreamingAssets, so video names are relative to that folder.
        vp.url = Path.Combine(Application.streamingAssetsPath, filename);
    }
}
