using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one localized message at a time on its panel; messages asked for while one is visible wait
/// in a queue.
/// </summary>
public class MessageController : MonoBehaviour
{
    private struct Message
    {
        public string titleKey;
        public string messageKey;
        public bool pauseGame;
    }

    private static MessageController instance;
    public static MessageController Instance
    {
        get
        {
            if (instance == null)
            {
                var nullOrMessageController = FindObjectOfType<MessageController>();
                if (nullOrMessageController == null)
                {
                    Debug.LogError("Couldn't find any MessageController instances in the scene");
                }
                else
                {
                    nullOrMessageController.Awake();
                }
            }
            return instance;
        }
    }

    [SerializeField] private GameObject messagePanel;
    [SerializeField] private Text titleText;
    [SerializeField] private Text messageText;

    private Queue<Message> queuedMessages = new Queue<Message>();
    // Held while a message that pauses the game is visible.
    private TimescaleTicket timescaleTicket;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogError("Destroyed duplicate MessageController instance " + gameObject.name);
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    public bool IsMessageVisible()
    {
        return messagePanel.activeSelf;
    }

    public void ShowMessage(string titleKey, string messageKey, bool pauseGame)
    {
        var message = new Message { titleKey = titleKey, messageKey = messageKey, pauseGame = pauseGame };
        if (IsMessageVisible())
        {
            queuedMessages.Enqueue(message);
            return;
        }
        Show(message);
    }

    /// <summary>
    /// Shows the achievement's message and obtains it, only when it is not obtained yet and its
    /// requirements are met. Returns whether it did.
    /// </summary>
    public bool ShowAchievementMessage(string titleKey, string messageKey)
    {
        if (AchievementManager.CheckAchievementByMessage(titleKey, messageKey) || !AchievementManager.RequirementsMetByMessage(titleKey, messageKey))
        {
            return false;
        }
        ShowMessage(titleKey, messageKey, true);
        AchievementManager.ObtainAchievementByMessage(titleKey, messageKey);
        return true;
    }

    /// <summary>
    /// For the panel's OK button: closes the message and shows the next queued one.
    /// </summary>
    public void HideMessage()
    {
        messagePanel.SetActive(false);
        if (timescaleTicket != null)
        {
            TimescaleController.ReleaseTimeScale(timescaleTicket);
            timescaleTicket = null;
        }
        if (queuedMessages.Count > 0)
        {
            Show(queuedMessages.Dequeue());
        }
    }

    private void Show(Message message)
    {
        titleText.text = Localization.GetText(message.titleKey);
        messageText.text = Localization.GetText(message.messageKey);
        messagePanel.SetActive(true);
        if (message.pauseGame)
        {
            timescaleTicket = TimescaleController.SetTimeScale(TimescaleVelocity.STOP);
        }
    }
}
