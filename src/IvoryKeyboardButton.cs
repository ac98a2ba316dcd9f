/*
 * Concrete key type that keeps the base press visuals, letting ivory prefabs carry an instantiable
 * component.
 */
using UnityEngine;

public class IvoryKeyboardButton : KeyboardButton
{
}
