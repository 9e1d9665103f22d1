/*
 * Singleton on-screen log window toggled with F2. HandleLog wraps each message in a rich-text
 * color tag and keeps a rolling list capped at maxLogs. It then rebuilds the whole text block.
 * While the window is open, Update rebuilds the text again every frame. The first instance
 * survives scene loads, and later copies destroy themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class DebugConsole : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; other scripts log through it, so it must exist before they call
    /// HandleLog.
    /// </summary>
    public static DebugConsole Instance;

    [Header("UI Elements")]
    public GameObject consoleWindow;
    public TMP_Text logText;
    public ScrollRect scrollRect;
    public Button clearButton;

    [Header("Settings")]
    public int maxLogs = 100;
    private List<string> logs = new List<string>();
    private bool isVisible = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        clearButton.onClick.AddListener(ClearLogs);
    }

    private void Update()
    {
        ToggleConsole();
    }

    public void HandleLog(string message, string colorHex = "#FFFFFF")
    {
        // Формирование цветного сообщения с использованием HTML-тегов
        string coloredMessage = $"<color={colorHex}>{message}</color>";
        logs.Add(coloredMessage);

        // Очистка старых логов при достижении лимита
        if (logs.Count > maxLogs)
        {
            // Only one entry is dropped per call, so with maxLogs 100 the 101st message evicts the
            // oldest and the list stays at 100.
            logs.RemoveAt(0);
        }

        // Обновление текста в UI
        UpdateLogDisplay();
    }

    private void UpdateLogDisplay()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (string log in logs)
        {
            sb.AppendLine(log);
        }

        logText.text = sb.ToString();
        // Layout must reflect the new text first, or the scroll position below is applied to the
        // old content size.
        Canvas.ForceUpdateCanvases();
        // A normalized position of (0, 0) is the bottom, where the newest line is.
        scrollRect.normalizedPosition = new Vector2(0, 0); // Прокрутка вниз
    }

    public void ToggleConsole()
    {
        if (Input.GetKeyDown(KeyCode.F2))
        {
            isVisible = !isVisible;
            consoleWindow.SetActive(isVisible);
        }

        if (isVisible)
        {
            UpdateLogDisplay();
        }
    }

    public void ClearLogs()
    {
        logs.Clear();
        // The text is emptied directly, without a rebuild from the now-empty list.
        logText.text = "";
    }
}
