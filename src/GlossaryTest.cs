using UnityEngine;
using UnityEngine.SceneManagement;

public class GlossaryTest : MonoBehaviour
{
	// Start is called before the first frame update
	private void Start()
	{
		// Logs the name of the scene that loaded, which shows where a scene change ended up.
		Debug.Log("Scene Change To: " + SceneManager.GetActiveScene().name);
	}

	// Update is called once per frame
	private void Update()
	{
	}
}
