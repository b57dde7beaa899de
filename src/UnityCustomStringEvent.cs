/*
 * Serializable UnityEvent with a string argument, so listeners can be assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityCustomStringEvent : UnityEvent<string>
{
}
