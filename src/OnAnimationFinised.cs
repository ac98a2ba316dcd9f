/*
 * Serializable UnityEvent with one bool argument, so inspector-assigned listeners can react when a
 * widget's animation ends.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[Serializable]
public class OnAnimationFinised : UnityEvent<bool> { }
