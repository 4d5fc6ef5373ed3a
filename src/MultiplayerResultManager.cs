/*
 * Shows the end-of-match dialog with both participants' names and starts loading both avatars as
 * coroutines. Start stores this component in the static Instance, so other code can reach it
 * through Instance only after Start has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerResultManager: MonoBehaviour
{
    public static MultiplayerResultManager Instance;

    public GameObject DialogMultiplayerResultManager;
    public Text Participant1Name;
    public Text Participant2Name;
    public Image Participant1AvatarImage;
    public Image Participant2AvatarImage;

    public void Start()
    {
        Instance = this;
    }

    public void OpenMultiplayerResultManager(string participant1Name, string participant2Name, string participant1imageURL, string participant2imageURL)
    {
        DialogMultiplayerResultManager.SetActive(true);
        this.Participant1Name.text = participant1Name;
        this.Participant2Name.text = participant2Name;

        // Each load is given a team: participant 1 gets Native when the local team is Maya and
        // Maya otherwise, and participant 2 gets the opposite.
        StartCoroutine(Helpers.LoadImage(Participant1AvatarImage, Helpers.CorrectHighResURL(participant1imageURL),
            GameState.Instance.CurrentTeam == GameState.Team.Maya ? GameState.Team.Native : GameState.Team.Maya));
        StartCoroutine(Helpers.LoadImage(Participant2AvatarImage, Helpers.CorrectHighResURL(participant2imageURL),
            GameState.Instance.CurrentTeam == GameState.Team.Maya ? GameState.Team.Maya : GameState.Team.Native));
    }
}
