/*
 * Connects a window header's title field and buttons to the window it sits under. Start adds three
 * title listeners, but only when the control window's entity is tagged Window. On end-edit, an App
 * window calls SetWindowSettings. On submit, a Browser window queues a save and then loads the
 * typed text as a URL, falling back to a search if the load throws. On submit or deselect, a
 * Portal window stores the new title and queues a save. GoBack, GoForward and Reload forward to
 * the window's web view, while SetHeaderColor and DisableControlWindowEvents change the header's
 * colour and buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using TMPro;
using UnityEngine.Networking;
using System.Runtime.InteropServices.ComTypes;
using UnityEngine.Events;

public class HeaderUi : MonoBehaviour
{   
    public HeaderEntity headerEntity;
    public const string HEADER_ENABLED = "#EBEBEB"; // 활성 상태 (진한 회색)
    public const string HEADER_DISABLED = "#F7F7F7"; // 비활성 상태 (밝은 회색)
    private WindowEntity windowEntity;
    
    void Awake()
    {
        // The search starts from the parent, so it can match the parent itself but not this
        // object. The listeners read windowType from this field but read title and settings from
        // headerEntity.controlWindowUi.windowEntity.
        windowEntity = transform.parent.GetComponentInParent<WindowEntity>();    
    }

    public async void Start()
    {
        // Objects not tagged Window get no title listeners from this component.
        if (headerEntity.controlWindowUi.windowEntity.CompareTag("Window"))
        {
            headerEntity.title.onEndEdit.AddListener(async (string input) => // Title 수정이 끝나고 실행함
            {
                // Each listener first compares the input with the stored title, so an unchanged
                // title does nothing. A null workspaces list on initHttp also blocks any save.
                if (input != headerEntity.controlWindowUi.windowEntity.windowSettings.title
                    && headerEntity.controlWindowUi.windowEntity.gameManager.initHttp.workspaces != null
                    && windowEntity.windowType == WindowType.App)
                {
                    headerEntity.controlWindowUi.windowEntity.SetWindowSettings(headerEntity.controlWindowUi.windowEntity,
                                                        "",
                                                        headerEntity.controlWindowUi.windowEntity.gameManager.workspaceController.currentWorkspace.workspaceId,
                                                        "",
                                                        "",
                                                        "",
                                                        null,
                                                        "",
                                                        false);
                }
                return; // explicit return for async lambda
            });

            // On submit, a Browser treats the typed text as an address and a Portal treats it as
            // its new title.
            headerEntity.title.onSubmit.AddListener(async (string input) => // Title 수정 시 실행함
            {
                if (input != headerEntity.controlWindowUi.windowEntity.windowSettings.title
                    && headerEntity.controlWindowUi.windowEntity.gameManager.initHttp.workspaces != null)
                {
                    // The save is awaited before LoadUrl, so the window's current state is queued
                    // before navigation replaces it.
                    if (windowEntity.windowType == WindowType.Browser)
                    {
                        // 브라우저의 경우 현재 상태 저장
                        await headerEntity.controlWindowUi.windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(headerEntity.controlWindowUi.windowEntity, true);

                        // 그리고 URL 로드
                        windowEntity.webviewController.webViewPrefab.WebView.LoadUrl(input);
                        // If waiting for the load throws, the input is escaped and sent as a
                        // search query instead. For example, "cat videos" is sent as cat+videos.
                        try
                        {
                            // 웹페이지 로드가 실제로 완료될 때까지 대기
                            await windowEntity.webviewController.webViewPrefab.WebView.WaitForNextPageLoadToFinish();
                        }
                        catch
                        {
                            windowEntity.webviewController.webViewPrefab.WebView.LoadUrl("https://search.brave.com/search?q=" + UnityWebRequest.EscapeURL(input));
                        }
                    }

                    // This is a separate if, not an else. The title is written into windowSettings
                    // before the save so that the queued request carries it.
                    if (windowEntity.windowType == WindowType.Portal)
                    {
                        headerEntity.controlWindowUi.windowEntity.windowSettings.title = input;

                        await headerEntity.controlWindowUi.windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(headerEntity.controlWindowUi.windowEntity, true);
                    }
                }
                return; // explicit return for async lambda
            });

            // Losing focus also saves a Portal title. After a submit has already stored the title,
            // the deselect that follows sees equal text and does nothing.
            headerEntity.title.onDeselect.AddListener(async (string input) => // Select 해제 시 실행함
            {
                if (input != headerEntity.controlWindowUi.windowEntity.windowSettings.title
                            && headerEntity.controlWindowUi.windowEntity.gameManager.initHttp.workspaces != null
                            && windowEntity.windowType == WindowType.Portal)
                {
                    headerEntity.controlWindowUi.windowEntity.windowSettings.title = input;
                    await headerEntity.controlWindowUi.windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(headerEntity.controlWindowUi.windowEntity, true);
                }
                return; // explicit return for async lambda
            });

            // Tutorial windows are matched by a name substring, and their buttons and title are
            // locked right after the listeners are added.
            if (headerEntity.controlWindowUi.windowEntity.name.Contains("Tutorial"))
            {
                DisableControlWindowEvents(headerEntity.controlWindowUi.windowEntity);
            }
        }
    }

    /// <summary>
    /// Browser 에서 이전으로 이동하는 버튼을 눌렀을 때 호출하는 함수입니다.
    /// </summary>
    public void GoBack()
    {
        windowEntity.webviewController.webViewPrefab.WebView.GoBack();
    }

    /// <summary>
    /// Browser 에서 다음으로 이동하는 버튼을 눌렀을 때 호출하는 함수입니다.
    /// </summary>
    public void GoForward()
    {
        windowEntity.webviewController.webViewPrefab.WebView.GoForward();
    }

    /// <summary>
    /// Browser 에서 새로고침 버튼을 눌렀을 때 호출하는 함수입니다.
    /// </summary>
    public void Reload()
    {
        windowEntity.webviewController.webViewPrefab.WebView.Reload();
    }

    /// <summary>
    /// Active 여부에 따라 Color 변경
    /// </summary>
    public void SetHeaderColor(bool isEnable)
    {
        string headerColorString = isEnable ? HEADER_ENABLED : HEADER_DISABLED;
        // Parsing the hex constant gives the grey, with white as the result if parsing fails.
        headerEntity.headerImage.color = ColorUtility.TryParseHtmlString(headerColorString, out Color headerColor) ? headerColor : Color.white;
    }
    
    /// <summary>
    /// 카테고리 생성을 하면서 창 생성이 되었으면, 컨트롤 윈도우의 이벤트는 모두 다 비활성하여야 함.
    /// 카테고리 창
    /// </summary>
    public void DisableControlWindowEvents(WindowEntity windowEntity)
    {
        // Only portals, action windows, portfolio windows, tutorial-named windows and unnamed
        // windows are changed. One tutorial check reads the control window's entity rather than
        // the argument.
        if (windowEntity.windowType == WindowType.Portal ||
            windowEntity.isActionWindow ||
            windowEntity.isPortfolio ||
            headerEntity.controlWindowUi.windowEntity.name.Contains("Tutorial") ||
            windowEntity.name == "Tutorial Window" ||
            windowEntity.name == "")
        {
            // Close and Minimize are hidden first. A Portal then shows Close again and hides
            // FullScreen, so it ends with only Close of the three visible.
            foreach (Button button in windowEntity.controlWindow.controlWindowUi.buttons)
            {
                if (button.name == ActionButton.Close.ToString() || button.name == ActionButton.Minimize.ToString())
                {
                    button.gameObject.SetActive(false);
                }
                
                if (windowEntity.windowType == WindowType.Portal)
                {
                    if (button.name == ActionButton.Close.ToString())
                    {
                        button.gameObject.SetActive(true);
                    }
                    else if (button.name == ActionButton.FullScreen.ToString())
                    {
                        button.gameObject.SetActive(false);
                    }
                }
            }
            
            // Browser and Portal titles stay editable because Start's listeners use them for URLs
            // and titles. The titles of all other matched windows become read-only.
            if (windowEntity.windowType != WindowType.Browser && windowEntity.windowType != WindowType.Portal)
            {
                windowEntity.headerEntity.title.interactable = false;
            }
        }
    }
}
