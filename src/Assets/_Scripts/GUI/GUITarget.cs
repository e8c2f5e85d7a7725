/*
 * Shows a creature in the target list and keeps its hit-chance dice, damage range, selection
 * overlay and glow in step with the controller's selected action, action node and move node.
 * OnDataChanged binds the creature and refreshes it, and Start subscribes to three GameController
 * events that each lead to the same Refresh.
 */
using UnityEngine;

public class GUITarget : TUIListItem
{
    public UITexture Texture;
    public UITexture ChanceTexture;
    public UILabel DamageRangeLabel;
    public GameObject Overlay;
    public GameObject Glow;

    public CreatureInstance Creature { get; set; }

    protected override void OnDataChanged(object data)
    {
        base.OnDataChanged(data);

        var newValue = data as CreatureInstance;
        // The appear effect plays only when the slot goes from empty to holding a creature, not
        // when one creature replaces another.
        var show = Creature == null && newValue != null;

        Creature = newValue;
        if (Creature != null)
        {
            Texture.mainTexture = Creature.Data.PreviewImage;
        }
        Refresh(GameController.Current.SelectedAction);

        if (show)
        {
            Audio.TriggerEvent("OnTargetBecameVisible");
            // Punches the scale by one unit over one second, after a one-second delay.
            iTween.PunchScale(gameObject, iTween.Hash(
                "amount", Vector3.one,
                "time", 1f,
                "delay", 1f));
        }
    }

    public void Start()
    {
        GameController.Current.SelectedActionNodeChanged += OnSelectedActionNodeChanged;
        GameController.Current.SelectedActionChanged += OnSelectedActionChanged;
        GameController.Current.SelectedMoveNodeChanged += OnSelectedMoveNodeChanged;
    }

    private void OnSelectedMoveNodeChanged(GameController controller, NavNode node)
    {
        // A move-node change matters only while an action is selected; otherwise the display is
        // left as it is.
        if (controller.SelectedAction != null)
        {
            Refresh(controller.SelectedAction);
        }
    }

    private void OnSelectedActionChanged(GameController controller, ActionInstance action)
    {
        Refresh(action);
    }

    private void OnSelectedActionNodeChanged(GameController controller, NavNode node)
    {
        Refresh(controller.SelectedAction);
    }

    private void Refresh(ActionInstance action)
    {
        if (Creature == null)
        {
            return;
        }

        // The dice and the range appear only when the action can reach the creature's node from
        // the selected move node. GetHitDice fills min and max, so 2 and 5 show as "2-5".
        if (action != null && action.CanTarget(Creature.Node, GameController.Current.SelectedMoveNode))
        {
            ChanceTexture.enabled = true;

            int min;
            int max;
            var hitDice = action.GetHitDice(Creature, out min, out max);
            ChanceTexture.mainTexture = HUD.Instance.GetDiceTexture(hitDice);
            DamageRangeLabel.text = string.Format("{0}-{1}", min, max);
        }
        else
        {
            ChanceTexture.enabled = false;
            DamageRangeLabel.text = string.Empty;
        }

        // The overlay marks the creature whose node is chosen as the action's target.
        Overlay.SetActive(Creature.Node == GameController.Current.SelectedActionNode);
        UpdateGlow(action);
    }

    private void UpdateGlow(ActionInstance action)
    {
        if (Glow != null)
        {
            if (action == null || Creature == null)
            {
                Glow.SetActive(false);
                return;
            }

            var status = action.GetStatus();
            // The glow needs a ready action, a valid target, and a creature that is not already
            // the chosen node.
            var active = status == ActionStatus.Ready && action.IsValidTarget(Creature) && GameController.Current.SelectedActionNode != Creature.Node;
            Glow.SetActive(active);
        }
    }
    public void OnTooltip(bool show)
    {
        if (show)
        {
            GUIInfoBox.Show(Creature);
        }
    }
}
