/*
 * Unit-tests the game's data classes without booting the game. It covers mail list sorting and
 * selection counts, the sent and notification boxes kept in PlayerPrefs, derived arena fields, the
 * party save level from GDS data, FTE message lookup, and SOAP envelope building. Several tests
 * replace shared statics such as Facade.Instance.dataStoreManager and GDSUtil.gdsVO. They rely on
 * the assembly's disabled test parallelization so that one test's replacement cannot reach
 * another.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FC.DS;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using ZENLANIX;
using ZENLANIX.DS;

namespace Game.Tests
{
	// Rules of the game's own data classes that the mail, arena, party and FTE jobs rest on.
	public class GameRulesTests
	{
		/// <summary>
		/// status 0 counts as unread; the notification test passes 1 for a mail it expects to be
		/// read already.
		/// </summary>
		static MailItemVO Mail(int id, bool select = false, int status = 0)
		{
			return new MailItemVO { mailId = id, select = select, status = status };
		}

		[Fact]
		public void MailListsSortNewestFirstAndCountTheSelection()
		{
			// The list holds a null entry; after Sort it is gone and ids run 9, 5, 3. Selection
			// counts are 0 for a null list or null mails.
			var list = new MailListVO { mails = new List<MailItemVO> { Mail(3), Mail(9, true), null, Mail(5, true) } };
			MailListVO.Sort(list);
			Assert.Equal(new[] { 9, 5, 3 }, list.mails.ConvertAll(m => m.mailId));
			Assert.Equal(2, MailListVO.GetSelectCount(list));
			Assert.Equal(0, MailListVO.GetSelectCount(null));
			Assert.Equal(0, MailListVO.GetSelectCount(new MailListVO { mails = null }));
			var black = new BlackListVO { blackList = new List<BlackItemVO> { new BlackItemVO { uid = 1, select = true }, new BlackItemVO { uid = 2 } } };
			Assert.Equal(1, BlackListVO.GetSelectCount(black));
		}

		/// <summary>
		/// Clears the "1_" PlayerPrefs keys first so mails saved by an earlier run cannot raise the
		/// counts.
		/// </summary>
		[Fact]
		public void SentAndNotificationBoxesKeepAHundredNewestMailsOnTheDevice()
		{
			Facade.Instance.dataStoreManager = new DataStoreManager();
			PlayerPrefs.DeleteKey("1_SentMailListPref");
			PlayerPrefs.DeleteKey("1_NotificationsPref");
			var sent = new SentMail();
			sent.Init();
			for (int i = 1; i <= 105; i++)
				sent.AddData(Mail(i));
			// 105 adds keep the newest 100 (ids 6 to 105), so the highest id stays 105.
			Assert.Equal(100, sent.GetMailCount());
			Assert.Equal(105, sent.GetMaxID());
			sent.SetSelect(105, true);
			sent.SetSelect(50, true);
			Assert.Equal(2, sent.GetSelectCount());
			sent.Delete(sent.GetSelectIds());
			// Deleting ids 105 and 50 leaves 98 mails with highest id 104.
			Assert.Equal(104, sent.GetMaxID());
			// Sent mail is never counted as unread, even with status 0.
			Assert.Equal(0, sent.GetUnreadCount());
			var shown = Facade.Instance.dataStoreManager.GetDataStore(SentMail.DataStore_MailSent).GetValue(string.Empty) as MailListVO;
			Assert.Equal(98, shown.mails.Count);

			// A fresh data store manager and a new SentMail still find 98 mails, so the box is
			// read back from PlayerPrefs, not from memory.
			Facade.Instance.dataStoreManager = new DataStoreManager();
			var reloaded = new SentMail();
			reloaded.Init();
			Assert.Equal(98, reloaded.GetMailCount());

			var notes = new NotificationsMail();
			notes.Init();
			// Of the three mails only id 2 has status 1, so two are unread until SetReaded(3)
			// leaves one.
			notes.UpdateData(new MailListVO { mails = new List<MailItemVO> { Mail(1), Mail(2, false, 1), Mail(3) } });
			Assert.Equal(2, notes.GetUnreadCount());
			notes.SetReaded(3);
			Assert.True(notes.IsRead(3));
			Assert.Equal(1, notes.GetUnreadCount());
		}

		[Fact]
		public void ArenaCountsCollectedMightRewardsFindsTheRankAndLocksOnRequirements()
		{
			// The parser accepts unquoted keys and single-quoted strings.
			var arena = JSON.ParseObject<SmallArenaVO>("{points:120, rank:4, arenaStatus:3, limit:[{type:'Level',min:1,max:10,locked:false}]," +
				"rewards:{might:[{points:100},{points:120},{points:200}], rank:[{highRank:1,lowRank:3},{highRank:4,lowRank:10}]}}");
			var big = new BigArenaVO { bigArenaId = 7, children = new List<SmallArenaVO> { arena } };
			// FixData copies the parent id 7 into each child's bigArena.
			big.FixData();
			Assert.Equal(7, arena.bigArena);
			// With 120 points, the might rewards at 100 and 120 count as collected and the one at
			// 200 does not: 2 of 3.
			Assert.Equal(2, arena.GetCollectedNum());
			Assert.Equal(3, arena.GetTotalNum());
			Assert.False(arena.rewards.rank[0].bRankHere);
			// Rank 4 falls in the 4–10 band, not in 1–3.
			Assert.True(arena.rewards.rank[1].bRankHere);
			Assert.Equal((int)ArenaStatusT.PREOPEN, arena.arenaStatus);
			Assert.Equal(arena.arenaStatus, (int)SmallArenaVO.ArenaStatus.Unopened);
			Assert.False(arena.isForbidden());
			arena.limit[0].locked = true;
			// isForbidden follows the locked flag of the level limit.
			Assert.True(arena.isForbidden());

			var ranking = JSON.ParseObject<ArenaRankingListVO>("{result:[{uid:1,name:'a',rank:1,points:50},{uid:2,name:'me',rank:9,points:1}], self:{uid:2,rank:2,points:40}}");
			// The list entry with self's uid 2 takes self's rank 2 and points 40, and self takes
			// that entry's name.
			ranking.mergeSelfData();
			Assert.Equal(2, ranking.result[1].rank);
			Assert.Equal(40, ranking.result[1].points);
			Assert.Equal("me", ranking.self.name);
		}

		[Fact]
		public void PartiesCanBeSavedFromTheLevelThatUnlocksTheLastSquad()
		{
			Facade.Instance.dataStoreManager = new DataStoreManager();
			GDSUtil.gdsVO = new GDSVO { playerLevel = new Dictionary<string, PlayerLevelVO> {
				{ "1", new PlayerLevelVO { level = 1, maxSquad = 1 } }, { "5", new PlayerLevelVO { level = 5, maxSquad = 2 } },
				{ "13", new PlayerLevelVO { level = 13, maxSquad = 3 } }, { "12", new PlayerLevelVO { level = 12, maxSquad = 3 } } } };
			// Clears the private static unlockLevel through reflection before the query, which is
			// then worked out from the gdsVO just set.
			typeof(GDSUtil).GetField("unlockLevel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			var player = new DataStoreJson("playerinfo", JObject.Parse("{level:11}"));
			Facade.Instance.dataStoreManager.Register(player);
			// The player is level 11, so saving is refused until the level is raised to 12.
			Assert.Equal(12, GDSUtil.gds_CanSavePartyLevel());
			Assert.False(GDSUtil.gds_CanSaveParty());
			player.SetValue("level", 12);
			Assert.True(GDSUtil.gds_CanSaveParty());
		}

		[Fact]
		public void OfflineFteMessagesAreFoundByStageAndStep()
		{
			var vo = JSON.ParseObject<FTEStageListVO>("{stages:{'1':{'150':[{id:'doGacha',data:{n:1}},{id:'playerInfoUpdate',data:{}}]}}}");
			List<JToken> msgs = vo.GetMsg(FTE.eFTEEvent.Event_Button_Tap, 150);
			Assert.Equal(new[] { "doGacha", "playerInfoUpdate" }, msgs.ConvertAll(m => (string)m["id"]));
			// Only step 150 under the first event key holds messages; another step or another
			// event gives null, not an empty list.
			Assert.Null(vo.GetMsg(1, 160));
			Assert.Null(vo.GetMsg(2, 150));
		}

		[Fact]
		public void SoapEnvelopeNestsTheParameterTreeAndEscapesValues()
		{
			var soap = new SoapObject { Service = "AMS:CreateAccount", ServiceNS = "xmlns:AMS=\"http://ams.example/SE/AMS\"" };
			// The root's empty key stands for the service element itself; its children become
			// nested elements in the order they were added.
			var root = new SimpleTree<DictionaryEntry>(new DictionaryEntry(string.Empty, null));
			root.Children.Add(new DictionaryEntry("AMS:realm", "WBID"));
			root.Children.Add(new DictionaryEntry("AMS:accountInfo", null)).Children.Add(new DictionaryEntry("AMS:Password", "a<b&c"));
			string xml = soap.BuildEnvelope(root);
			// The value's < and & are escaped as entities, and ServiceNS is written into the
			// envelope exactly as given.
			Assert.Contains("<soap:Body><AMS:CreateAccount><AMS:realm>WBID</AMS:realm><AMS:accountInfo><AMS:Password>a&lt;b&amp;c</AMS:Password></AMS:accountInfo></AMS:CreateAccount></soap:Body>", xml);
			Assert.Contains("xmlns:AMS=\"http://ams.example/SE/AMS\"", xml);
		}
	}
}
