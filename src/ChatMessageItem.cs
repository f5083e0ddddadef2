/*
 * Puts a message string into its text field, if one is assigned.
 */
using UnityEngine;
using TMPro;

public class ChatMessageItem : MonoBehaviour
{
    public TMP_Text messageText;

    public void Setup(string message)
    {
        if (messageText != null)
        {
            messageText.text = message;
        }
    }
}
