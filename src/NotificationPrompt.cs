/*
 * The main menu's prompt that asks for permission to send notifications; its content and buttons
 * are set up in the scene.
 */
using UnityEngine;

public class NotificationPrompt : MonoBehaviour
{
}
