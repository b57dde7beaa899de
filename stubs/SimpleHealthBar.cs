// Stand-in for the Simple Health Bar UI asset's component: the game calls nothing on it.
public class SimpleHealthBar : UnityEngine.MonoBehaviour
{
}
