/*
 * Loads the scene named StartupScene as soon as this component starts, on its first frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EmptySceneController : MonoBehaviour
{
    private void Start()
    {
        Transition();
    }

    private void Transition()
    {
        SceneManager.LoadScene("StartupScene");
    }
}
