/*
 * Quits through GameManager on exit, and on each enable selects the first Button found beneath it
 * so keyboard or gamepad navigation has a starting point.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
	private void Start()
	{

	}

	public void OnPlayButtonClicked()
	{

	}

	public void OnOptionsButtonClicked()
	{

	}

	public void OnExitButtonClicked()
	{
		GameManager.Quit();
	}

    private void OnEnable()
    {
        EventSystem.current.SetSelectedGameObject(GetComponentInChildren<Button>().gameObject);
    }
}
