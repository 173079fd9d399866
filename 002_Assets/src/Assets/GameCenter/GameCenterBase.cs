/*
 * A Unity component that declares leaderboard and achievement operations as virtual no-op defaults
 * for subclasses to override, and exposes three events that derived classes raise through
 * protected callback methods to report online status, achievement progress and score responses.
 */
using UnityEngine;

public class GameCenterBase : MonoBehaviour {

	public event onlineStatusDelegate onlineStatusHandler;
	public event responseAchievmentDelegate responseAchievmentHandler;
	public event responseScoreDelegate responseScoreHandler;

	public delegate void onlineStatusDelegate(string gamecenterId, bool isOnline);
	public delegate void responseAchievmentDelegate(string achievmentId, int percent);
	public delegate void responseScoreDelegate(string categoryId, int score);

	/// <summary>
	/// Reports not signed in unless an override says otherwise.
	/// </summary>
	public virtual bool IsAuthenticated() {
		return false;
	}
	
	public virtual void Authenticate() {
	}

	public virtual void ShowGamecenter() {
	}

	public virtual void ShowAchievement() {
	}
	
	public virtual void ShowLeaderboard() {
	}
	
	public virtual void UpdateScore(long score, string categoryID) {
	}
	
	public virtual void UpdateAchievment(string achievmentId, int percent) {
    }
	
	# region handle callback from iOS
	
	/// <summary>
	/// Passes the arguments unchanged to the subscribers of the matching event; the other two
	/// callbacks follow the same pattern.
	/// </summary>
	protected void CallbackOnlineStatus(string playerId, bool isOnline) {
		onlineStatusHandler(playerId, isOnline);
	}
	
	protected void CallbackOnResponseAchievment(string achievmentId, int percent) {
		responseAchievmentHandler(achievmentId, percent);
	}
	
	protected void CallbackOnResponseScore(string categroyId, int score) {
		responseScoreHandler(categroyId, score);
	}
	
	# endregion
}
