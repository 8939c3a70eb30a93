/*
 * Holds the current game phase in a public enum field. Start and Update do nothing.
 */
using UnityEngine;

public class GameControllerScript : MonoBehaviour
{
    public GameStates gameStates;

    public enum GameStates
    {
        WeakeUp,
        Logo,
        Title,
        Game,
        Config,
        Save,
        Load,
        Ending,
        CgMode,
        SceenMode,
    }
	void Start ()
	{

	}
	void Update ()
	{

	}
}
