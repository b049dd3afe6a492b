/*
 * Fills and animates the info panel for a selected entity. SetEntity shows the window, attaches it
 * to the entity's overlay and chooses the title. It then calls SetLevelLabel, which writes the
 * level line and, when the entity is not being dragged, clears cost and limit and may put a
 * current/max capacity ratio into costLabel through UpdateCapacityLabel. SetCostLabel fills
 * costLabel and limitLabel with the price and count for buying copies of the entity. FadeIn and
 * FadeOut animate the labels and the two backing sprites.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SelectedInfoWinController : MonoBehaviour
{
	// UI
	public UILabel titleLabel;
	public UILabel levelLabel;
	public UILabel costLabel;
	public UILabel limitLabel;

	public UISprite titleBacking;
	public UISprite levelBacking;

	public void FadeIn()
	{
		// Alpha is set to zero first so the fades start from invisible, and the backings are
		// switched on before fading in.
		titleLabel.alpha = 0.0f;
		levelLabel.alpha = 0.0f;
		titleBacking.alpha = 0.0f;
		levelBacking.alpha = 0.0f;

		titleBacking.gameObject.SetActive(true);
		levelBacking.gameObject.SetActive(true);

		Util.FadeIn(titleLabel, 0.1f);
		Util.FadeIn(levelLabel, 0.1f);
		Util.FadeIn(costLabel, 0.1f);
		Util.FadeIn(limitLabel, 0.1f);
		Util.FadeInSpecific(titleBacking, 0.4f, 0.1f);
		Util.FadeInSpecific(levelBacking, 0.4f, 0.1f);
	}

	public void FadeOut(Action OnComplete)
	{
		// Each of the six fades is counted with IncrementTotalCount before it starts and reports
		// back through IncrementCompleteCount. The backings are deactivated in the action handed
		// to Start.
		MultiCompleteDetector allLabelFadeOutHandler = new MultiCompleteDetector();

		allLabelFadeOutHandler.IncrementTotalCount();
		Util.FadeOut(titleLabel, 0.1f, allLabelFadeOutHandler.IncrementCompleteCount);

		allLabelFadeOutHandler.IncrementTotalCount();
		Util.FadeOut(levelLabel, 0.1f, allLabelFadeOutHandler.IncrementCompleteCount);

		allLabelFadeOutHandler.IncrementTotalCount();
		Util.FadeOut(costLabel, 0.1f, allLabelFadeOutHandler.IncrementCompleteCount);
		
		allLabelFadeOutHandler.IncrementTotalCount();
		Util.FadeOut(limitLabel, 0.1f, allLabelFadeOutHandler.IncrementCompleteCount);
		allLabelFadeOutHandler.IncrementTotalCount();
		Util.FadeOut(titleBacking, 0.1f, allLabelFadeOutHandler.IncrementCompleteCount);

		allLabelFadeOutHandler.IncrementTotalCount();
		Util.FadeOut(levelBacking, 0.1f, allLabelFadeOutHandler.IncrementCompleteCount);


		allLabelFadeOutHandler.Start(
			()=>{
				titleBacking.gameObject.SetActive(false);
				levelBacking.gameObject.SetActive(false);
			}
		);
	}

	public void SetEntity(EntityController ec)
	{
		gameObject.SetActive(true);

		ec.GetOverlayComponent().addSelectedInfoWin(gameObject);

		string name = ec.GetDisplayName();
		// A supply drop's name is replaced by the event title when that config exists. A troop's
		// name is set later and overrides both.
		if (ec.HasTag(TagEnum.supplydrop) && Main.gameConfig.supplyDropEventConfig != null)
		{
			name = Main.gameConfig.supplyDropEventConfig.title;
		}

		SetLevelLabel(ec);
		
		if (ec.GetTagComponent().HasTag(TagEnum.troop))
		{
			name = TroopConfig.GetDisplayName(ec.entityId);
		}
	
		// An empty or null name clears the title and hides its backing, so no empty plate is
		// shown.
		if (string.IsNullOrEmpty(name))
		{
			titleLabel.text = string.Empty;
			titleBacking.gameObject.SetActive(false);
		}
		else
		{
			titleLabel.text = name.Colorized(UIMarkup.selectedItemNameColor);
			titleBacking.gameObject.SetActive(true);
		}

		WinMgr.GetInstance().SetActiveAnimated(ec.gameObject, true);

		// While the entity is being dragged, it keeps a reference to this window.
		if (ec.IsDragging())
		{
			ec.SetSelectedInfoWin(this);
		}
	}

	public void SetLevelLabel(EntityController ec)
	{
		//Set the label
		if(ec.IsUpgradable())
		{
			// Branches are checked in order. A town hall shows the player's age name, and a
			// draggable purchase shows the drag or pick hint. A building with level above 0 that
			// is not a citizen_home shows its level text and number, and anything else gets an
			// empty line.
			if(ec.GetTagComponent().HasTag(TagEnum.town_hall))
			{
				levelLabel.text = UIMarkup.levelColor + Age.GetAgeName(Main.GetInstance().pm.GetAge());
			}
			else if (ec.IsPurchaseMode() && ec.IsDraggablePurchase())
			{
				if(ec.IsDragging())
				{
					levelLabel.text = UIMarkup.levelColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("selected_drag");
				}
				else
				{
					levelLabel.text = UIMarkup.levelColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("selected_pick");
				}
			}
			else if(ec.GetLevel()>0 && !ec.GetTagComponent().HasTag(TagEnum.citizen_home))
			{
				levelLabel.text = UIMarkup.levelColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + ec.GetLevel().ToString();
			}
			else
			{
				levelLabel.text = string.Empty;
			}
		}
		else if(Tag.HasTag(ec, TagEnum.shipment_delivery))
		{
			levelLabel.text = ec.GetShipmentName();
		}
		else if (Tag.HasTag(ec, TagEnum.emissary))
		{
			if (Tag.HasTag(ec, TagEnum.emissary_special_deal_trade_goods))
			{
				levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("being_delivered");
			}
			else
			{
				levelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("selected_tribute");
			}
		}
		else
		{
			levelLabel.text = string.Empty;
		}
		
		// The level backing is hidden when the text is empty or the label is still nearly
		// transparent (alpha below 0.15), for example partway through a fade.
		if (levelLabel.text == string.Empty || levelLabel.alpha < 0.15f)
			levelBacking.gameObject.SetActive(false);
		else				
			levelBacking.gameObject.SetActive(true);
		
		// While dragging, cost and limit are left untouched, so text written by SetCostLabel stays
		// visible.
		if(!ec.IsDragging()) {
			costLabel.text = string.Empty;
			limitLabel.text = string.Empty;
			
			// The capacity ratio is shown only for built entities (level above 0) that are not
			// upgrading, and it is written into costLabel.
			if(ec.GetLevel()>0 && !ec.IsUpgrading())
			{
				UpdateCapacityLabel(ec);
			}
		}
	}

	public void SetCostLabel(EntityController ec, int count, int modifier = 0)
	{
		int obstructedCount = 0;
		// For walls, gate_base and bastion entities are subtracted from the wall count. With 10
		// walls, 2 gate bases and 1 bastion, buildingCount is 7.
		if (ec.entityId == TagEnum.wall)
		{
			obstructedCount = Main.GetInstance().tagQuery.Get(TagEnum.gate_base).Count;
			obstructedCount += Main.GetInstance().tagQuery.Get(TagEnum.bastion).Count;
		}
		
		int buildingCount = Main.GetInstance().tagQuery.Get(ec.entityId).Count - obstructedCount;
		int stashCount = Main.GetInstance().pm.GetStashCount(ec.name);
		int maxStat = Main.GetInstance().pm.GetTotalMaxStat(ec.entityId);
		bool rampingCost = MarketItemConfig.HasRampingCosts(ec.entityId);
		
		
		
		TagEnum costType;

		if(rampingCost)
		{
			// With ramping costs, the resource type comes from the ramp entry for the next
			// building, at index buildingCount + 1.
			costType = MarketItemConfig.GetRampingCost(ec.entityId, (buildingCount + 1)).tag;
		}
		else
		{
			costType = ec.GetCostType();
		}
		
		// totalCount is the number owned after the purchase plus modifier. uniqueCount is the
		// number of copies not covered by the stash.
		int totalCount = buildingCount + count + modifier;
		int uniqueCount = count - stashCount;

		int total = Main.GetInstance().pm.GetTotalStat(costType);
		
		int cost = 0;
		if (rampingCost)
		{
			//Prereq: uniqueCount and totalCount must be accurate because they're used to calculate original buildingCount
			while (uniqueCount > 0)
			{
				// Worked example: buildingCount 4, count 3, stashCount 1 and modifier 0 give
				// totalCount 7 and uniqueCount 2. The loop then adds the ramp amounts at indexes 6
				// and 7.
				cost += MarketItemConfig.GetRampingCost(ec.entityId, (totalCount - uniqueCount + 1)).GetAmount();
				uniqueCount--;
			}
		}
		else
		{
			// With flat costs, the price is the per-unit amount times uniqueCount. A zero or
			// negative uniqueCount leaves the cost at 0.
			if (uniqueCount > 0)
			{
				cost = uniqueCount * ec.GetCostAmount();
			}
		}

		// The cost is coloured as an error when it exceeds the player's current total of that
		// resource.
		if(cost > total)
		{
			costLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(cost) + UIMarkup.endMarkup + string.Empty + UIMarkup.GetResourceTextIcon(costType);
		}
		else
		{
			costLabel.text = NumericFormatter.ToDelimitedString(cost) + string.Empty + UIMarkup.GetResourceTextIcon(costType);
		}
		// The limit reads totalCount, then a backslash, then maxStat, and is coloured as an error
		// when the total would exceed the max.
		limitLabel.text =  ((totalCount > maxStat) ? UIMarkup.errorColor : string.Empty) + NumericFormatter.ToDelimitedString(totalCount) + "\\" + NumericFormatter.ToDelimitedString(maxStat);
	}


	
	private void UpdateCapacityLabel(EntityController ec)
	{
		int current = 0;
		int max = 0;

		if(ec.HasTag(TagEnum.troop_camp))
		{
			if(ec.HasTag(TagEnum.mercenary_camp))
			{
				// Mercenaries are counted in blocks by integer division: a population of 25 with a
				// block size of 10 shows 2.
				current = Main.GetInstance().troopMgr.GetTotalMercenaryPopulation() / GlobalVars.MercArmyBlockSize;
				max = ec.GetMercenaryCap() / GlobalVars.MercArmyBlockSize;
			}
			else if(ec.HasTag(TagEnum.castle))
			{
				current = ec.GetActiveGenerals().Count;
				max = ec.pm.GetTotalMaxStat(TagEnum.GENERALS);
			}
			else if(ec.HasTag(TagEnum.stronghold))
			{
				current = ec.GetActiveTroopSpellCount();
				max = ec.GetTroopSpellCapacity();
			}
			else
			{
				int enqueuedTroopPopulaiton = 0;
				
				// A camp whose CapStat is TROOPS sums the enqueued population of all melee camps,
				// and any other camp sums the ranged ones. The troop manager's existing population
				// for the same stat is then added.
				TagEnum troopCampTypeTag = ((ec.CapStat() == TagEnum.TROOPS) ? TagEnum.melee : TagEnum.ranged);
				IList<EntityController> troopCampList = Main.GetInstance().tagQuery.Get(troopCampTypeTag);
				
				//add up population units from all the other enqueued troop camps
				foreach(EntityController troopCampEc in troopCampList)
				{
					enqueuedTroopPopulaiton += troopCampEc.GetEnqueuedTroopPopulation();
				}
				
				int total = enqueuedTroopPopulaiton + Main.GetInstance().troopMgr.GetTotalTroopPopulation(ec.CapStat());
				
				current = total;
				max = Main.GetInstance().troopMgr.GetTroopCapacity(ec.CapStat());
			}
		}
		else if (ec.HasTag(TagEnum.spell_factory))
		{
			current = ec.GetEnqueuedSpellCount() + ec.pm.GetTotalSpellCount();
			max = ec.pm.GetTotalStat(TagEnum.SPELLS) + ec.pm.GetTotalStat(TagEnum.BONUS_SPELLS);
		}
		else if(ec.HasTag(TagEnum.embassy))
		{
			current = ec.GetNumActiveCoalitions();
			max = ec.GetMaxStats().Get(TagEnum.COALITIONS);
		}

		// A max of 0 clears the text. This covers entities matching none of the tags above.
		if(max > 0)
		{
			costLabel.text = NumericFormatter.ToDelimitedString(current) + "/" + NumericFormatter.ToDelimitedString(max);
		}
		else
		{
			costLabel.text = string.Empty;
		}
	}
}
