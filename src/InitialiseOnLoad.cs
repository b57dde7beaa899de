/*
 * Before the first scene loads, instantiates three manager prefabs from Resources and keeps each
 * across scene loads; DrawableDictionary is an empty abstract base.
 */
using UnityEngine;

public class InitialiseOnLoad
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void OnBeforeSceneLoadRuntimeMethod ()
	{
		Object.DontDestroyOnLoad (Object.Instantiate (Resources.Load<GameObject> ("Prefabs/SoundManager")));
		Object.DontDestroyOnLoad (Object.Instantiate (Resources.Load<GameObject> ("Prefabs/PauseManager")));
		Object.DontDestroyOnLoad (Object.Instantiate (Resources.Load<GameObject> ("Prefabs/GlossaryManager")));
	}
}

public abstract class DrawableDictionary
{

}
