using UnityEngine;

public class DisableWhenNotInEditor : MonoBehaviour {
	void Awake () {
		#if UNITY_EDITOR && !UNITY_5
		#else
		if (!Debug.isDebugBuild) {
			this.gameObject.SetActive(false);
		}
		#endif
	}
}
