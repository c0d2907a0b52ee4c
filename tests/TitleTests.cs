using System.Linq;
using UnityEngine;
using Xunit;

// The program starts on Loading, moves to the title, shows the menu and a tip, and bots fight
// on the title map behind it.
public class TitleTests {
	[Fact]
	public void TitleMenuTipsAndFightingBots() {
		Session s = Session.Start();
		string shown = s.Run("wait 5\nshow");
		Assert.Contains("Canvas/MainMenu/Play3D/Text: Play", shown);
		Assert.Contains("Canvas/Tip: ", shown);
		Assert.Equal(-1, Globals.mode);
		Assert.Equal(3, Soldier.list.Count);	// half the title map's 6 spawn points
		foreach (Soldier so in Soldier.list) Assert.True(Physics.Raycast(so.transform.position, Vector3.down, 100, 1 << 8));	// over the map
		Assert.Contains(Soldier.list, so => so.GetComponent<CharacterController>().isGrounded);
		Vector3[] before = Soldier.list.Select(so => so.transform.position).ToArray();
		bool someoneDied = false;
		for (int i = 0; i < 40 * 60 && !someoneDied; i++) {
			EngineLoop.Frame();
			someoneDied = Soldier.list.Any(so => so.deadState);
		}
		Assert.True(someoneDied);
		Assert.Contains(Soldier.list, so => (so.transform.position - before[Soldier.list.IndexOf(so)]).magnitude > 5);
	}
}
