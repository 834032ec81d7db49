/*
 * Drives the game through its party menus with input commands passed to Run, then checks the
 * static player and team state, the loaded scene, HUD texts and on-screen text for Deathmatch,
 * Basketball, Carrot Grab, King of the Hill and pausing. Party is the shared entry point: it
 * starts the program and walks from the title to a chosen player count, mode, team setup and
 * level, so most tests begin inside a loaded level. The menus write to static Player state, so
 * Dispose resets the count and teams before the base cleanup runs. Private members are reached by
 * name through Scenes.Get or through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using SBM.UI.Screens;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PartyTests : GameTest, System.IDisposable
    {
        /// The party menu sets the game's static player count and teams: back to one player without a team.
        public new void Dispose()
        {
            // The method is declared new and the class lists IDisposable again, so the interface
            // call reaches this method; base.Dispose runs last, after the statics are reset.
            Player.PlayerCount = 1;
            // Players 1 to 4 are cleared, which covers the four-player test as well as the two-
            // and three-player ones.
            for (int i = 1; i <= 4; i++) Player.SetPlayerTeam(i, Team.None);
            base.Dispose();
        }

        /// Title → main menu → Party Mode → player count → game mode (→ team select) → level: the scene loads.
        void Party(int players, int mode, int level, params string[] teamSelect)
        {
            Program.Start();
            // Two Downs in the main menu select Party Mode; the waits give each menu time before
            // the next tap.
            Run("wait 5", "tap 0 Menu_Submit", "wait 2", "tap 0 Menu_Down", "tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 1.5");
            // The count list starts at two players: 2 taps nothing, 3 taps Down once and 4 twice,
            // as the later test that goes from 3 to 4 with one Down shows.
            for (int i = 2; i < players; i++) Run("tap 0 Menu_Down");
            Run("tap 0 Menu_Submit", "wait 1");
            // mode is the row in the mode list: 0 loads Deathmatch, 1 Basketball and 2 Carrot
            // Grab, as the scene names asserted below show.
            for (int i = 0; i < mode; i++) Run("tap 0 Menu_Down");
            Run("tap 0 Menu_Submit", "wait 1");
            // Only team modes open team select: the given commands run there first, then a
            // half-second wait and a submit confirm the teams.
            if (mode > 0) Run(teamSelect.Concat(new[] { "wait 0.5", "tap 0 Menu_Submit", "wait 1" }).ToArray());
            // Level 1 is the first entry and each Right moves one level on, so level 2 loads the
            // scene ending in _2.
            for (int i = 1; i < level; i++) Run("tap 0 Menu_Right");
            Run("tap 0 Menu_Submit", "wait 2");
        }

        /// Puts a player onto the kill zone.
        void Kill(int playerIndex) => Run("put Player " + playerIndex + " 0 -10 0", "wait 0.1");


        /// <summary>
        /// Player numbers start at 1 while the Texts_PlayerLives array starts at 0, so player 2
        /// reads element 1.
        /// </summary>
        static string Lives(int playerIndex) => Scenes.Get<Text[]>(UIScreenDeathmatch.Instance, "Texts_PlayerLives")[playerIndex - 1].text;

        static string Hud(UIScreen hud, string text) => Scenes.Get<Text>(hud, text).text;

        /// <summary>
        /// Visibility is read from the panel's UIRectLerper, not from its GameObject.
        /// </summary>
        static bool PanelShown(UIScreen screen, string panel) => Scenes.Get<UIRectLerper>(screen, panel).IsShown();

        [Fact]
        public void PartyMenuPicksPlayersModeTeamsAndLevel()
        {
            // Three players, mode 1 (Basketball), level 2; in team select, input 0 (player 1) and
            // input 1 (player 2) each roll right once.
            Party(3, 1, 2, "tap 0 RollRight", "wait 0.5", "tap 1 RollRight", "wait 0.5");
            Assert.Equal("Basketball_2", Scene);
            Assert.Equal(3, Player.PlayerCount);
            Assert.Equal(3, Player.AllPlayers.Count);
            // 1 and 2 start red, 3 blue; player 1 rolls over to blue, then player 2 may not leave red alone.
            Assert.Equal(new[] { Team.Blue, Team.Red, Team.Blue }, new[] { 1, 2, 3 }.Select(Player.GetPlayerTeam));
            Assert.Contains("[screen] Screen_Basketball", Program.Screen());
        }

        [Fact]
        public void TeamsStayChosenUntilThePlayerCountChanges()
        {
            Party(3, 2, 1, "tap 0 RollRight");
            // From the pause menu the second entry leaves for the menu; one Cancel then steps back
            // from the level select.
            Run("tap 0 Pause", "wait 1", "tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 3", "tap 0 Menu_Cancel", "wait 1");
            // Leaving the level and coming back through the menu keeps the chosen teams while the
            // player count is unchanged.
            Assert.Equal(new[] { Team.Blue, Team.Red, Team.Blue }, new[] { 1, 2, 3 }.Select(Player.GetPlayerTeam));
            // back to the player count (3 still selected), 4 players, Carrot Grab still selected: teams made anew
            Run("tap 0 Menu_Cancel", "wait 1", "tap 0 Menu_Cancel", "wait 1", "tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 1", "tap 0 Menu_Submit", "wait 1");
            Assert.Equal(4, Player.PlayerCount);
            // With four players the teams are rebuilt as two red then two blue, discarding player
            // 1's earlier roll.
            Assert.Equal(new[] { Team.Red, Team.Red, Team.Blue, Team.Blue }, new[] { 1, 2, 3, 4 }.Select(Player.GetPlayerTeam));
        }

        [Fact]
        public void DeathmatchLastPlayerWithLivesWinsThenRestarts()
        {
            Party(2, 0, 1);
            Assert.Equal("Deathmatch_1", Scene);
            // After the 3.5 s wait each player starts with 10 lives.
            Run("wait 3.5");
            Assert.Equal("10", Lives(2));
            Kill(2);
            Assert.Equal("9", Lives(2));
            // A kill costs a life at once, and the player stays dead until the respawn delay,
            // which the next 3.5 s wait outlasts.
            Assert.False(Player.GetByIndex(2).Alive);
            Run("wait 3.5");
            Assert.True(Player.GetByIndex(2).Alive);
            // Nine more kills, ten in all, bring player 2 from 10 lives to 0; each wait lets the
            // respawn happen before the next kill, and after the last kill the player is not
            // revived.
            for (int i = 0; i < 9; i++) { Kill(2); Run("wait 3.5"); }
            Assert.False(Player.GetByIndex(2).Alive);
            Assert.Contains("Player 1 wins!", Program.Screen());

            // Menu_Up then Submit picks restart on the results screen; both players are back to 10
            // lives and player 2 is alive.
            Run("tap 0 Menu_Up", "tap 0 Menu_Submit", "wait 4");
            Assert.DoesNotContain("wins!", Program.Screen());
            Assert.Equal(new[] { "10", "10" }, new[] { Lives(1), Lives(2) });
            Assert.True(Player.GetByIndex(2).Alive);
        }

        [Fact]
        public void DeathmatchPickupsAppearAtFreeSpawnPointsAndCarrotAddsLives()
        {
            Party(2, 0, 3);
            Scenes.Get<List<ItemSpawnData>>(GameManagerDeathmatch.Instance, "ItemsSpawnData")[1].SpawnPriority = 0; // carrots only: the lottery has its own test
            // Forty seconds gives the spawner time to reach its limit of two pickups.
            Run("wait 40");
            var pickups = Object.FindObjectsOfType<ItemPickupTrigger>();
            var points = Object.FindObjectsOfType<ItemSpawnPoint>();
            Assert.Equal(2, pickups.Length); // MaxAllowedPickups
            // Each pickup must be recorded by exactly one spawn point at the same position, so no
            // point is shared and none points at a pickup elsewhere.
            foreach (var pickup in pickups)
                Assert.Single(points, p => p.OccupyingItemPickupTrigger == pickup && p.transform.position == pickup.transform.position);

            var carrot = pickups.FirstOrDefault(p => p.name.StartsWith("ItemPickup_Carrot"));
            Assert.NotNull(carrot);
            var point = points.Single(p => p.OccupyingItemPickupTrigger == carrot);
            // Moving the carrot onto player 1 triggers the pickup without any input.
            carrot.transform.position = Player.GetByIndex(1).transform.position;
            Run("wait 1");
            Assert.Equal("11", Lives(1));
            // Compared with == because Unity's overloaded equality reports a destroyed object as
            // null: the carrot is consumed and its spawn point is freed.
            Assert.True(carrot == null);
            Assert.Null(point.OccupyingItemPickupTrigger);
        }

        [Fact]
        public void DeathmatchLotteryDrawsByPriority()
        {
            Party(2, 0, 1);
            var game = GameManagerDeathmatch.Instance;
            // The lottery method is private, so it is fetched by reflection and invoked with no
            // arguments.
            var choose = typeof(GameManagerDeathmatch).GetMethod("ChooseItemPickupTriggerFromLottery", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var data = Scenes.Get<List<ItemSpawnData>>(game, "ItemsSpawnData");
            Assert.Equal(2, data.Count);
            // With the priorities as loaded, 800 draws should give the first prefab about three
            // times in four, 600; the range allows 80 either way for chance.
            int carrots = Enumerable.Range(0, 800).Count(_ => (ItemPickupTrigger)choose.Invoke(game, null) == data[0].Prefab);
            Assert.InRange(carrots, 520, 680); // 3 tickets of 4
            // At priority zero the first entry holds no tickets, so every draw must return the
            // second prefab.
            data[0].SpawnPriority = 0;
            Assert.All(Enumerable.Range(0, 50), _ => Assert.Equal(data[1].Prefab, (ItemPickupTrigger)choose.Invoke(game, null)));
        }

        [Fact]
        public void BasketballThreeHoopsWinForTheSideTeamThenMenuReturnsToLevelSelect()
        {
            Party(2, 1, 1);
            Assert.Equal("Basketball_1", Scene);
            var game = GameManagerBasketball.Instance;
            var hoop = GameObject.Find("Hoop_L").GetComponent<BasketballHoop>();
            // Which side red plays on is read from the manager, so the test holds for either
            // assignment; the left hoop belongs to that team.
            Team team = game.Teamside_red == TeamSide.Left ? Team.Red : Team.Blue;
            Assert.Equal(team, hoop.Team);
            // The left goal light takes that team's colour and the right one does not.
            Color color = team == Team.Red ? SBMConstants.Color_Team_Red : SBMConstants.Color_Team_Blue;
            Assert.Equal(color, GameObject.Find("GoalLight_L").GetComponent<MeshRenderer>().material.color);
            Assert.NotEqual(color, GameObject.Find("GoalLight_R").GetComponent<MeshRenderer>().material.color);

            Run("wait 4");
            var ball = GameObject.Find("Basketball");
            Assert.Equal(Vector3.one, ball.transform.localScale); // respawned after the countdown
            for (int score = 1; score <= 3; score++)
            {
                // The ball put at x = -7, height 3.1, scores in the left hoop; after 0.5 s the
                // left score reads 1, then 2, then 3, and the 2 s wait spaces the scores apart.
                Run("put Basketball -7 3.1 0", "wait 0.5");
                Assert.Equal(score.ToString(), Hud(UIScreenBasketball.Instance, "Text_TeamScore_Left"));
                Run("wait 2");
            }
            // Three scores end the match for the left hoop's team.
            Assert.Contains(team + " team wins!", Program.Screen());

            // Submit on the results leaves for the menu, which comes back at the party level
            // select.
            Run("tap 0 Menu_Submit", "wait 3");
            Assert.Equal("Menu", Scene);
            Assert.True(PanelShown(UIScreenPartyMode.Instance, "Panel_LevelSelect"));
        }

        [Fact]
        public void HoopShowsTheParticlesOfItsTeam()
        {
            Party(2, 1, 1);
            Run("wait 4");
            // The ball is dropped at each hoop's x: ScoreParticles_A shows only for a red hoop and
            // ScoreParticles_B only for a blue one.
            foreach (var hoop in Object.FindObjectsOfType<BasketballHoop>())
            {
                Run("put Basketball " + hoop.transform.position.x + " 3.1 0", "wait 0.1");
                Assert.Equal(hoop.Team == Team.Red, Scenes.Get<GameObject>(hoop, "ScoreParticles_A").activeSelf);
                Assert.Equal(hoop.Team == Team.Blue, Scenes.Get<GameObject>(hoop, "ScoreParticles_B").activeSelf);
                Run("wait 2");
            }
        }

        [Fact]
        public void CarrotGrabFullerBasketWinsWhenTheTimerEnds()
        {
            Party(2, 2, 1);
            Assert.Equal("CarrotGrab_1", Scene);
            // In Carrot Grab every player's jetpack has infinite fuel from the start.
            Assert.All(Player.AllPlayers, p => Assert.True(p.GetComponentInChildren<ItemWearableJetpack>().InfiniteFuel));
            Run("wait 13");
            var hud = UIScreenCarrotGrab.Instance;
            // After 13 s the round timer is between 75 and 85 s, and the HUD shows its whole
            // seconds, truncated by the int cast.
            float left = GameManagerCarrotGrab.Instance.RoundTimeRemaining;
            Assert.InRange(left, 75f, 85f);
            Assert.Equal(((int)left).ToString(), Scenes.Get<UIRectLerper>(hud, "text_RoundTime_RectLerper").GetComponent<Text>().text);
            // Two carrots go to the right basket and one to the left, which the HUD shows as 1 :
            // 2.
            Run("put Carrot_1 6.5 1 0", "put Carrot_2 7.5 1 0", "put Carrot_3 -7 1 0", "wait 0.5");
            var right = GameObject.Find("Basket_R").GetComponent<CarrotGrabBasket>();
            Assert.Equal(2, right.CarrotCount);
            Assert.Equal(new[] { "1", "2" }, new[] { Hud(hud, "Text_TeamScore_Left"), Hud(hud, "Text_TeamScore_Right") });

            Kill(1);
            Run("wait 3.5");
            // After a death and respawn the jetpack again has infinite fuel.
            Assert.True(Player.GetByIndex(1).GetComponentInChildren<ItemWearableJetpack>().InfiniteFuel);
            // Eighty more seconds run past the timer's end, and the team of the fuller right
            // basket wins.
            Run("wait 80");
            Assert.Contains(right.Team + " team wins!", Program.Screen());

            // Restart: the carrots are back at their places, and the baskets and the HUD agree on 0 : 0.
            Run("tap 0 Menu_Left", "tap 0 Menu_Submit", "wait 1");
            // On restart Carrot_1 is back at its start point.
            Assert.Equal(new Vector3(-3f, 2.5f, 0f), GameObject.Find("Carrot_1").transform.position);
            Assert.Equal(0, right.CarrotCount);
            Assert.Equal(new[] { "0", "0" }, new[] { Hud(hud, "Text_TeamScore_Left"), Hud(hud, "Text_TeamScore_Right") });
        }

        [Fact]
        public void CarrotGrabTieHasNoWinner()
        {
            // Level 2 with nobody touching the carrots: the baskets stay equal, so the timer's end
            // gives a draw.
            Party(2, 2, 2);
            Run("wait 95");
            Assert.True(GameManagerCarrotGrab.Instance.RoundOver);
            Assert.Contains("Draw!", Program.Screen());
        }

        [Fact]
        public void KingOfTheHillZoneMarksThePlayerInside()
        {
            Program.Start();
            Run("wait 5");
            Player.PlayerCount = 2;
            GameManagerKingOfTheHill game;
            using (Engine.Building())
            {
                // A manager and a trigger zone at x = 20 are built by hand instead of reaching
                // King of the Hill through the menu.
                game = Scenes.Obj("GameManager").AddComponent<GameManagerKingOfTheHill>();
                var zone = Scenes.Obj("Zone");
                zone.transform.position = new Vector3(20f, 0f, 0f);
                zone.AddComponent<BoxCollider>().isTrigger = true;
                zone.AddComponent<KingOfTheHillZone>();
            }
            Player.GetByIndex(2).transform.position = new Vector3(20f, 0f, 0f);
            Run("wait 0.1");
            // Only player 2 stands in the zone; PlayerInZone has four slots counted from 0, so
            // slot 1 alone is true.
            Assert.Equal(new[] { false, true, false, false }, Scenes.Get<bool[]>(game, "PlayerInZone"));
        }

        [Fact]
        public void PauseResumesAndGoesBackToTheMenu()
        {
            Party(2, 0, 2);
            Run("wait 4", "tap 0 Pause", "wait 1");
            var hud = UIScreenDeathmatch.Instance;
            // Pausing freezes time with timeScale 0 and shows the pause panel; Resume is the first
            // entry, so Submit resumes and sets timeScale back to 1.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(PanelShown(hud, "Panel_Pause"));
            Assert.Contains("Resume", Program.Screen());
            Run("tap 0 Menu_Submit", "wait 1");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(PanelShown(hud, "Panel_Pause"));

            // The second pause entry leaves for the menu, which returns at the level select.
            Run("tap 0 Pause", "wait 1", "tap 0 Menu_Down", "tap 0 Menu_Submit", "wait 3");
            Assert.Equal("Menu", Scene);
            Assert.True(PanelShown(UIScreenPartyMode.Instance, "Panel_LevelSelect"));
            // One Right and Submit from there start Deathmatch_2.
            Run("tap 0 Menu_Right", "tap 0 Menu_Submit", "wait 2");
            Assert.Equal("Deathmatch_2", Scene);
        }

        [Fact]
        public void EasterPeriodIsTheWeekEitherSideOfTheTablesEasterDay()
        {
            // The calculation is private and static, so it is invoked by reflection with a null
            // target.
            var days = typeof(Easter).GetMethod("CalculateDaysUntilEaster", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            int Days(int y, int m, int d) => (int)days.Invoke(null, new object[] { new System.DateTime(y, m, d) });
            Assert.Equal(7, Days(2027, 3, 21)); // Easter 2027 is 28 March
            // Counts run from the table's Easter day in either direction: a week before and a week
            // after both give 7, and the next day gives 8.
            Assert.Equal(7, Days(2027, 4, 4));
            Assert.Equal(8, Days(2027, 4, 5));
            Assert.Equal(int.MaxValue, Days(2040, 4, 1)); // past the table: never
        }
    }
}
