/*
 * Decides whether a character should be outfitted with its uniform and have its ammo refilled. The
 * sequence holds four conditions followed by the OutfitUniformAndRefillAmmo action, added in that
 * order. A character passes when it is not an Automaton and is idle or on a defend, attack or
 * train order. It must also not already be heading for a weapon, armor or ammo item, and must have
 * a uniform from its squad position or, outside a squad, from its profession.
 */
using Game.BehaviorTree;

using GameLibrary;

namespace Game.Behaviors
{
    public sealed class EquipItems : Sequence<Character>
    {
        public EquipItems()
        {
            AddNode(new Condition<Character>(IsIntelligent));
            // Idle characters and those on the three listed orders pass; every other job fails, so
            // equipment is left alone while working.
            AddNode(new Condition<Character>(HasJobThatDoesntEvaluateItems));
            AddNode(new Condition<Character>(IsNotPickingUpUniform));
            AddNode(new Condition<Character>(AssetsIsSet));
            AddNode(new OutfitUniformAndRefillAmmo());
        }

        TaskResult IsIntelligent(Character character, float dt)
        {
            if (character is Automaton)
            {
                return BehaviorTree.TaskResult.Failure;
            }
            return BehaviorTree.TaskResult.Success;
        }

        TaskResult HasJobThatDoesntEvaluateItems(Character character, float time)
        {
            if (character.Job == null || (
                     character.Job is DefendOrder || character.Job is AttackOrder || character.Job is TrainOrder))
            {
                return BehaviorTree.TaskResult.Success;
            }
            return BehaviorTree.TaskResult.Failure;
        }

        private TaskResult IsNotPickingUpUniform(Character character, float time)
        {
            // With no need goal set nothing is being picked up, so equipping runs.
            if (character.CurrentNeedGoal == null)
            {
                return BehaviorTree.TaskResult.Success;
            }

            var itemSettings = GnomanEmpire.Instance.GameDefs.ItemSettings;
            var uniformSettings = GnomanEmpire.Instance.GameDefs.UniformSettings;
            // Need goals that are not Items fall through to Success.
            Item item = character.CurrentNeedGoal as Item;
            if (item != null)
            {
                if (uniformSettings.IsWeapon(item.ItemID))
                {
                    return TaskResult.Failure;
                }
                else if (uniformSettings.IsArmor(item.ItemID))
                {
                    return TaskResult.Failure;
                }
                else if (itemSettings.IsAmmoContainer(item.ItemID))
                {
                    return TaskResult.Failure;
                }
                else if (itemSettings.ItemIDToAmmoID(item.ItemID) != ItemDef.ITEMID_NONE)
                {
                    return TaskResult.Failure;
                }
            }
            return TaskResult.Success;
        }

        private TaskResult AssetsIsSet(Character character, float time)
        {
            var squadPos = character.SquadPosition();
            // Outside a squad the profession's uniform decides; with none, the character drops
            // everything equipped before failing, so this check changes state.
            if (squadPos == null)
            {
                if (character.Mind.Profession.Uniform != null)
                {
                    return TaskResult.Success;
                }
                else
                {
                    character.DropEverythingEquipped();
                    return TaskResult.Failure;
                }
            }
            else if (squadPos.Uniform == null)
            {
                return TaskResult.Failure;
            }
            
            return TaskResult.Success;
        }
    }
}
