// Stand-in for Stan's GooglePlayInvitationManager: invitations to this player are files in the data folder (invitations/<id>.json), watched each frame while the listener is registered.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePlayInvitationManager : GooglePlayService<GooglePlayInvitationManager>
{
	public static Action<GP_Invite> ActionInvitationAccepted = delegate { };
	public static Action<GP_Invite> ActionInvitationReceived = delegate { };
	public static Action<List<GP_Invite>> ActionInvitationLoaded = delegate { };
	public static Action<string> ActionInvitationRemoved = delegate { };

	// Invitations this player accepted or declined: their files go, but that is no removal by the inviter.
	private static HashSet<string> handled = new HashSet<string>();

	private bool listening;
	private HashSet<string> known = new HashSet<string>();

	internal static void Handled(string invitationId)
	{
		handled.Add(invitationId);
	}

	public void RegisterInvitationListener()
	{
		listening = true;
		known.Clear();
		if (GooglePlayStore.SignedIn)
			foreach (InvitationRecord invitation in GooglePlayStore.InvitationsTo(GooglePlayStore.Me))
				known.Add(invitation.id);
	}

	public void UnregisterInvitationListener()
	{
		listening = false;
	}

	public void LoadAllInvitations()
	{
		Later(() =>
		{
			List<GP_Invite> invitations = new List<GP_Invite>();
			if (GooglePlayStore.SignedIn)
				invitations = GooglePlayStore.InvitationsTo(GooglePlayStore.Me).ConvertAll(GooglePlayStore.ToInvite);
			GooglePlayStore.Log(GooglePlayStore.Me + " has " + invitations.Count + " invitation(s)");
			ActionInvitationLoaded(invitations);
		});
	}

	public void TriggerActionInvitationLoaded(List<GP_Invite> invitations)
	{
		ActionInvitationLoaded(invitations);
	}

	/// <summary>
	/// Invitations are found here by reading the shared invitation files once a frame, not pushed
	/// by a server. An id that was not in the list at registration and was not accepted or declined
	/// here counts as received. A known id whose file has gone, and that this player did not
	/// handle, counts as withdrawn.
	/// </summary>
	protected override void Poll()
	{
		if (!listening || !GooglePlayStore.SignedIn)
			return;
		List<InvitationRecord> current = GooglePlayStore.InvitationsTo(GooglePlayStore.Me);
		List<InvitationRecord> received = current.FindAll(i => !known.Contains(i.id) && !handled.Contains(i.id));
		List<string> removed = new List<string>();
		foreach (string id in known)
			if (!current.Exists(i => i.id == id))
				removed.Add(id);
		foreach (InvitationRecord invitation in received)
			known.Add(invitation.id);
		foreach (string id in removed)
			known.Remove(id);
		// Packets first: what a peer sent before inviting (a rematch's 500) arrives before the invitation.
		if (received.Count > 0)
			GooglePlayRTM.instance.Deliver();
		foreach (InvitationRecord invitation in received)
		{
			GooglePlayStore.Log(GooglePlayStore.Me + " received invitation " + invitation.id + " (" + invitation.type + ") from " + invitation.from + " (" + invitation.fromName + ")");
			ActionInvitationReceived(GooglePlayStore.ToInvite(invitation));
		}
		foreach (string id in removed)
			if (!handled.Contains(id))
			{
				GooglePlayStore.Log("invitation " + id + " was withdrawn");
				ActionInvitationRemoved(id);
			}
	}
}
