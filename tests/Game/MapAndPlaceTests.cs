/*
 * Checks map clouds and place behaviour in the shared test scene. Cloud<T> hangs a cloud under the
 * map panel, and the tests turn that panel off and on so the cloud checks quest or purchase state
 * again. The other tests set Game and place fields directly, then read back the current place,
 * quest lists, percentages, prices, levels and neighbours.
 */
using UnityEngine;
using Xunit;

// The map's clouds and the places the party travels to.
public class MapAndPlaceTests : GameTestBase
{
	/// <summary>
	/// Makes a cloud carrying component T as a child of Panel-Map and activates the whole panel, so
	/// the cloud starts active and its component runs with the panel.
	/// </summary>
	static GameObject Cloud<T>() where T : Component
	{
		GameObject map = Panel("Panel-Map");
		GameObject cloud = new GameObject("Cloud");
		cloud.AddComponent<T>();
		cloud.transform.parent = map.transform;
		map.SetActiveRecursively(true);
		return cloud;
	}

	[Fact]
	public void FirstCloudLiftsOnceTheTravelQuestIsCompleted()
	{
		GameObject cloud = Cloud<CloudMap>();
		Assert.True(cloud.active);

		Game.questsCompleted.Add("Campaign01_Quest55_Travel");
		// The assert comes only after the panel is turned off and on again, which lets the cloud
		// see the newly completed quest.
		Panel("Panel-Map").SetActiveRecursively(false);
		Panel("Panel-Map").SetActiveRecursively(true);
		Assert.False(cloud.active);
	}

	[Fact]
	public void HalloweenCloudStaysUntilTheDlcIsBought()
	{
		GameObject cloud = Cloud<CloudMap2>();
		Assert.True(cloud.active);

		Store.MarkPurchased("Halloween");
		Panel("Panel-Map").SetActiveRecursively(false);
		Panel("Panel-Map").SetActiveRecursively(true);
		Assert.False(cloud.active);
	}

	[Fact]
	public void DlcPlaceCannotBeEnteredUntilBought()
	{
		Game.place = "Village";
		// With the Halloween DLC required and not bought, the move to Forest is refused and the
		// current place object stays Village.
		Forest.dlcRequiredToAccess = DLC_Campaign.Halloween;
		Game.place = "Forest";
		Assert.Equal("Village", Game.placeGO.name);

		Store.MarkPurchased("Halloween");
		// After the purchase the same move succeeds; this time the result is read through
		// GetCurrentPlace.
		Game.place = "Forest";
		Assert.Equal("Forest", GameLibrary.Instance.GetCurrentPlace().name);
	}

	[Fact]
	public void NameAndDescriptionComeFromThePlacesSheet()
	{
		// The sheet is tab-separated with KEY and EN columns; the name is looked up under the
		// place's key and the description under that key plus "_Description".
		Sheet("Places", "KEY\tEN\nForest\tWhispering Forest\nForest_Description\tOld trees and goblins.\n");
		Assert.Equal("Whispering Forest", Forest.placeName);
		Assert.Equal("Old trees and goblins.", Forest.description);
	}

	[Fact]
	public void PlaceListsTheQuestsStartingThereWhosePlacesExist()
	{
		Game.currentCampaign = Campaign;
		Quest lost = NewQuest("Lost", QuestType.Travel, "Atlantis", "Village");
		Quest forestQuest = NewQuest("FromForest", QuestType.Travel, "Village", "Village");
		forestQuest.originPlaceName = "Forest";

		// Lost leads to Atlantis, which does not resolve to a place, so it is left out; FromForest
		// is listed at Forest once its originPlaceName is set there.
		Assert.Equal(new[] { SceneQuest }, Village.quests);
		Assert.Equal(new[] { forestQuest }, Forest.quests);
		Assert.DoesNotContain(lost, Village.quests);
	}

	[Fact]
	public void OpenQuestsDropCompletedAndLockedOnesCampaignFirst()
	{
		Game.currentCampaign = Campaign;
		Quest side = NewQuest("Side", QuestType.Travel, "Forest", "Village");
		Quest locked = NewQuest("Locked", QuestType.Travel, "Forest", "Village");
		locked.preRequisites.Add(side);
		// Locked needs Side first, so it stays hidden while Side is open; the campaign's
		// SceneQuest comes before the side quests in both lists.
		Assert.Equal(new[] { SceneQuest, side }, Village.GetQuests());

		Game.questsCompleted.Add(side.name);
		// Once Side is completed it drops out, and Locked, its prerequisite met, takes its place.
		Assert.Equal(new[] { SceneQuest, locked }, Village.GetQuests());
	}

	[Fact]
	public void CompletedPercentageCountsQuestsNoLongerOpen()
	{
		Game.currentCampaign = Campaign;
		NewQuest("Side", QuestType.Travel, "Forest", "Village");
		// SceneQuest and Side are both open at Village, giving 0; completing SceneQuest leaves 1
		// of 2 done, 0.5; Forest is expected to report 1.
		Assert.Equal(0f, Village.QuestCompletedPercentage);
		Game.questsCompleted.Add(SceneQuest.name);
		Assert.Equal(0.5f, Village.QuestCompletedPercentage);
		Assert.Equal(1f, Forest.QuestCompletedPercentage);
	}

	[Fact]
	public void TravelPriceFollowsTheCostBonus()
	{
		Forest.travelPrice = 100;
		Game.lessTravelCost = -0.2f;
		// A bonus of -0.2 takes 20% off, so a price of 100 becomes 80.
		Assert.Equal(80, Forest.TravelPrice);
	}

	[Fact]
	public void HigherLevelIsTheStrongestMonstersOrElseThePlacesOwn()
	{
		Forest.level = 2;
		Forest.monsters.Add("Dragon");
		Goblin.level = 4;
		Village.level = 3;
		Game.gamePlus = 1;
		// Forest's own level is 2, but the expected 4 matches the Goblin level set above; the
		// added Dragon does not change the result.
		Assert.Equal(4, Forest.GetHigherLevelOfMonster());
		// Village at level 3 is expected to give 33 with gamePlus set to 1.
		Assert.Equal(33, Village.GetHigherLevelOfMonster());
	}

	[Fact]
	public void UnknownNeighboursAreLeftOut()
	{
		Village.nearbyPlaces.Add("Atlantis");
		// Atlantis does not resolve to a place, so only Forest comes back.
		Assert.Equal(new[] { Forest }, Village.GetNearbyPlaces());
	}
}
