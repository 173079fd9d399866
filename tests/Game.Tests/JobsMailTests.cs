/*
 * Tests mail with two parties. The GameSession drives one account through the mail screens, while
 * Post sends raw requests to the same server as another account. Those requests either deliver
 * mail before the session logs in or read back what the server stored. Reading back through Post
 * shows that client actions reached the server and did not only change the screen.
 */
using System.Net.Http;
using Xunit;

// mail: inbox, notices, sent, blacklist, attachments and the compose/read/sent/loot states
public class JobsMailTests
{
	// a request to the server stand-in as another player's client would send it; answers the reply
	static string Post(GameSession game, string id, string form)
	{
		// The proxy is turned off so the request goes straight to game.server.Url; each .Result
		// blocks until the reply body is read, keeping the helper synchronous.
		using (var h = new HttpClient(new HttpClientHandler { UseProxy = false }))
			return h.PostAsync(game.server.Url + "/cardserver/public/" + id, new StringContent(form + "&gameVersion=1.0.0")).Result.Content.ReadAsStringAsync().Result;
	}

	// logs in and opens the mail state from home, after veteran has sent Rich mails with these titles
	static GameSession OpenMail(string mobileId, params string[] mailsFromVeteran)
	{
		var game = new GameSession();
		// Titles go into the form unescaped, so they must be URL-safe words; the content is
		// already form-encoded and decodes to Arena tonight?.
		foreach (var title in mailsFromVeteran) Post(game, "sendMail", "mobileId=veteran&to=Rich&title=" + title + "&content=Arena+tonight%3F");
		// Login comes after the posts so the inbox fetched when the mail state opens already
		// contains these mails.
		game.Login(mobileId);
		game.CloseLoginReward(); game.Do("click MAIL", "wait 2");
		return game;
	}

	[Fact]
	public void AMailSentByOnePlayerArrivesInTheOthersInbox()
	{
		using (var game = OpenMail("veteran")) {
			Assert.StartsWith("stack: mail", game.States);
			// The sent tab shows the recipient, Rich, in the same FromeLabel that shows senders in
			// the inbox.
			game.Do("click compose", "wait 1", "type ToInput Rich", "type TitleInput Hello", "type ContentInput Team up?", "click Send", "wait 2", "click sent", "wait 1");
			Assert.StartsWith("stack: mail", game.States);
			Assert.Contains("FromeLabel (UILabel) \"Rich\"", game.Screens);
			game.Do("click MailList[0]", "wait 1");
			Assert.StartsWith("stack: MailSentInfo, mail", game.States);
			Assert.Contains("ContentLabel (UILabel) \"Team up?\"", game.Screens);
			// Reading rich's inbox through Post confirms the mail reached the server with the
			// sender name Veteran.
			var inbox = Post(game, "getInbox", "mobileId=rich&maxId=0");
			Assert.Contains("\"senderName\":\"Veteran\"", inbox);
			Assert.Contains("\"content\":\"Team up?\"", inbox);
		}
	}

	[Fact]
	public void ReadingMarksTheMailReadAndTheSelectedMailsAreDeleted()
	{
		using (var game = OpenMail("rich", "First", "Second")) {
			// Both mails are unread, so the title counts 2; DeleteBtn is absent until a checkbox
			// is ticked.
			Assert.Contains("messageTitle (UILabel) \"Messages(2)\"", game.Screens);
			Assert.DoesNotContain("DeleteBtn", game.Screens);
			// Index 1 holds First, the earlier mail, so the list puts the later mail at index 0.
			game.Do("click MailList[1]", "wait 1");
			Assert.StartsWith("stack: MailMessageInfo, mail", game.States);
			Assert.Contains("SubjectLabel (UILabel) \"First\"", game.Screens);
			game.Do("click Reply", "wait 1");
			Assert.Contains("ToInput (UIPanel) input=\"Veteran\"", game.Screens);
			// The first close leaves the reply form and the second leaves the read view; opening
			// First marked it read, so the count drops to 1.
			game.Do("click close", "wait 1", "click close", "wait 1");
			Assert.Contains("messageTitle (UILabel) \"Messages(1)\"", game.Screens);
			// ClickCheckBox 2 ticks the second row, First, and DeleteBtn removes it from the
			// screen and from the server's inbox.
			game.Do("click ClickCheckBox 2", "wait 1", "click DeleteBtn", "wait 2");
			Assert.DoesNotContain("\"First\"", game.Screens);
			Assert.Contains("\"Second\"", game.Screens);
			Assert.DoesNotContain("First", Post(game, "getInbox", "mobileId=rich&maxId=0"));
		}
	}

	[Fact]
	public void AMailSentToAPlayerAtHomeShowsOnTheBadgeAfterTheNextUpdateSeed()
	{
		using (var game = new GameSession("rich")) {
			game.CloseLoginReward();
			Post(game, "sendMail", "mobileId=veteran&to=Rich&title=Raid&content=Tonight");
			// The badge only refreshes on the chrome state's updateSeed; pushing m_updateSeedTime
			// far into the past makes it due during the next wait instead of after a full
			// interval.
			GameSession.Fresh("GameStateChrome", "m_updateSeedTime", -100000000f); // the next updateSeed is due
			game.Do("wait 2");
			Assert.Contains("MailCount (UILabel) \"2\"", game.Screens);
		}
	}

	[Fact]
	public void AnEmptyRecipientOrBodyIsRefusedAndNothingIsSent()
	{
		using (var game = OpenMail("veteran")) {
			// The first attempt has a recipient and title but no content; the second, from a fresh
			// form, has content but no recipient.
			game.Do("click compose", "wait 1", "type ToInput Rich", "type TitleInput Hello", "click Send", "wait 1");
			Assert.StartsWith("stack: confirmDialoge, newMessage", game.States);
			Assert.Contains("\"Enter a recipient and a message.\"", game.Screens);
			game.Do("click ButtonOK", "wait 1", "click close", "wait 1", "click compose", "wait 1", "type ContentInput Hi", "click Send", "wait 1");
			Assert.StartsWith("stack: confirmDialoge, newMessage", game.States);
			// rich's inbox on the server is still empty, so neither refused attempt was sent.
			Assert.Contains("\"mails\":[]", Post(game, "getInbox", "mobileId=rich&maxId=0"));
		}
	}

	[Fact]
	public void BlockingAMailsSenderStopsTheirMailUntilUnblocked()
	{
		using (var game = OpenMail("rich", "Spam")) {
			// Blocking the sender of the ticked mail puts Veteran on the blacklist tab, whose
			// button the game names blackist.
			game.Do("click ClickCheckBox", "wait 1", "click BlockBtn", "wait 2", "click blackist", "wait 2");
			Assert.Contains("FromeLabel (UILabel) \"Veteran\"", game.Screens);
			// While Veteran is blocked the server refuses Veteran's mail with serverLogicError;
			// after unblocking, the same request returns a sendMail event.
			Assert.Contains("serverLogicError", Post(game, "sendMail", "mobileId=veteran&to=Rich&title=Again&content=Hi"));
			game.Do("click ClickCheckBox", "wait 1", "click UnblockBtnBtn", "wait 2");
			Assert.Contains("NoMailNode (UILabel) \"Nobody is blocked\"", game.Screens);
			Assert.Contains("\"id\":\"sendMail\"", Post(game, "sendMail", "mobileId=veteran&to=Rich&title=Again&content=Hi"));
		}
	}

	[Fact]
	public void AttachmentsAreLootedAndNoticesDeleted()
	{
		using (var game = OpenMail("veteran")) {
			// The Attachment tab lists mails that carry items; its first one holds a stack of
			// five.
			game.Do("click Attachment", "wait 2", "click MailList[0]", "wait 1");
			Assert.StartsWith("stack: MailAttachment, mail", game.States);
			Assert.Contains("itemNum (UILabel) \"X5\"", game.Screens);
			// Loot claims the items and removes the mail, and the server's attachment list is then
			// empty.
			game.Do("click Loot", "wait 2");
			Assert.StartsWith("stack: mail", game.States);
			Assert.Contains("NoMailNode (UILabel) \"No attachments\"", game.Screens);
			Assert.Contains("\"mails\":[]", Post(game, "getAttachmentList", "mobileId=veteran&maxId=0"));
			game.Do("click notifications", "wait 2");
			Assert.Contains("noticeTitle (UILabel) \"Notices(2)\"", game.Screens);
			// A click without an index ticks the first notice; deleting it lowers the count to 1
			// and the server no longer returns the Arena season notice.
			game.Do("click ClickCheckBox", "wait 1", "click DeleteBtn", "wait 2");
			Assert.Contains("noticeTitle (UILabel) \"Notices(1)\"", game.Screens);
			Assert.DoesNotContain("Arena season", Post(game, "getNotification", "mobileId=veteran"));
		}
	}
}
