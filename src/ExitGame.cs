/*
 * Quits the built application when Exit is called, for example by a UI button.
 */
using UnityEngine;

public class ExitGame : MonoBehaviour
{
    public void Exit()
    {
        Application.Quit();
    }
}
