/*
 * Fixes SerializableDictionaryBase to string keys and AudioClip values, giving Unity a concrete
 * non-generic type it can serialize.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SceneNameMusicDictionary : SerializableDictionaryBase<string, AudioClip>
{

}
