/*
 * Shows one card in an NGUI list slot and lets the player tap it to select or hold it to inspect
 * it enlarged. The slot's data (an action instance, a card or a container item) arrives through
 * OnDataChanged. OnDataChanged resolves Card, ActionInstance and ContainerItem, hooks the
 * instance's events, then runs Reset and Refresh. Refresh redraws art, labels, glow, availability
 * and the cooldown backside. OnPress and Update turn a hold longer than LongPressThresHold into
 * Inspect, which records the current pose and calls BringToFront to spring the card to screen
 * centre at InspectScale. The static InspectedCard keeps one card inspected at a time, and Return
 * springs it back. Start caches the panel and collider and subscribes to game events, and
 * OnDestroy removes those subscriptions.
 */
using UnityEngine;
using C7.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System;

/*
 * GUICard class will use a provide card and display it correctly*/
public class GUICard : TUIListItem
{
    #region Inspect Logic

    /// <summary>
    /// Seconds of holding (compared against Time.time) before a press counts as a long press; it
    /// seeds the per-instance LongPressThresHold.
    /// </summary>
    private const float DefaultLongPressThresHold = 0.4f;

    /// <summary>
    /// Shared by every GUICard, so at most one card is recorded as inspected; it is written only
    /// through IsInspected.
    /// </summary>
    public static GUICard InspectedCard { get; private set; }

    public bool IsInspected
    {
        get { return InspectedCard == this; }
        // Before storing, any other inspected card is sent back through its Return, which clears
        // InspectedCard itself. Setting false on a card that is not inspected therefore still
        // returns whichever card is inspected and leaves InspectedCard null.
        set
        {
            // Make sure to return current inspected card if we aren't it
            if (InspectedCard != null && InspectedCard != this)
                InspectedCard.Return();

            InspectedCard = value ? this : null;
        }
    }

    public AbilityCard Ability { get { return this.Card as AbilityCard; } }

    public ActionCard ActionCard
    {
        // Prefers the card of the live action instance; otherwise casts Card, giving null for
        // abilities, consumables or container items.
        get { return this.ActionInstance != null ? this.ActionInstance.Card : this.Card as ActionCard; }
    }

    public ActionData ActionData
    {
        // Instance data wins over the card's static Action, so in-match values reflect the live
        // instance; container items and non-action cards yield null, which hides all stats in
        // RefreshData.
        get
        {
            if (this.ActionInstance != null)
                return this.ActionInstance.Data;
            else if (this.ActionCard != null)
                return this.ActionCard.Action;
            else
                return null;
        }
    }

    public ActionInstance ActionInstance { get; private set; }

    public Card Card { get; private set; }

    public ContainerItem ContainerItem { get; private set; }

    public MonsterCard Monster { get { return this.Card as MonsterCard; } }

    /// <summary>
    /// Position and Rotation are the pose captured by RefreshTransform, which is where Return goes
    /// when returnToDeck is false.
    /// </summary>
    public Vector3 Position { get; set; }

    /// <summary>
    /// Target of Return(returnToDeck: true); RefreshTransform and Start only set it when the card
    /// has no GUICardList parent.
    /// </summary>
    public Vector3 DeckPosition { get; set; }

    public Vector3 Rotation { get; set; }

    public Vector3 DeckRotation { get; set; }

    /// <summary>
    /// Panel alpha remembered so Return can fade back to it after BringToFront made the card fully
    /// opaque.
    /// </summary>
    public float Alpha { get; set; }

    public GameObject Backside;
    public UI2DSprite BaseTexture;
    public UILabel CostLabel;
    public UILabel Description;
    public UI2DSprite DescriptionBackground;
    public UI2DSprite BorderSprite;
    public UILabel RangeLabel;
    public UILabel StrengthLabel;
    public UITexture Texture;
    public UILabel TitleLabel;
    public UI2DSprite TitleBannerSprite;
    public UILabel TypeLabel;
    public GameObject Glow;
    public UI2DSprite CostSprite;
    public UI2DSprite RangeSprite;
    public GameObject CardObject;
    public GameObject EmptySlotObject;
    public TUIList EffectsList;
    /// <summary>
    /// Per-instance hold time in seconds checked by Update.
    /// </summary>
    public float LongPressThresHold = DefaultLongPressThresHold;
    public UITexture AvailabilityTexture;
    public UI2DSprite TypeSprite;
    public UI2DSprite TargetSprite;
    public UILabel TargetLabel;
    public UILabel DurationLabel;
    public UILabel DurationPermanentLabel;
    public UI2DSprite DurationSprite;
    public UI2DSprite ContainerOverlaySprite;
    public Sprite SpellSprite;
    public Sprite MagicItemSprite;
    public Sprite ScrollSprite;
    public Sprite CataclysmSprite;
    public Sprite ConsumableSprite;
    public Sprite PowerCostSprite;
    public Sprite WarpstoneCostSprite;
    public Sprite MagicDamageSprite;
    public Sprite MagicDamageBoostedSprite;
    public Sprite PhysicalDamageSprite;
    public Sprite PhysicalDamageBoostedSprite;
    public Sprite RangedDamageSprite;
    public Sprite RangedDamageBoostedSprite;
    public Sprite AugmentSprite;
    public Sprite AugmentBoostedSprite;
    public Sprite HexSprite;
    public Sprite HexBoostedSprite;
    public Sprite FriendlyFireSafeSprite;
    public Sprite FriendlyFireUnsafeSprite;
    public Sprite LineOfSightSprite;
    public Sprite FreeTargetingSprite;
    public Sprite CommonBorderSprite;
    public Sprite LegendaryBorderSprite;
    public Sprite FabledBorderSprite;
    public Sprite ConsumableBorderSprite;
    public Sprite LegendaryContainerOverlay;
    public Sprite MythicContainerOverlay;
    public UILabel CooldownLabel;
    /// <summary>
    /// Scale the card tweens to while inspected; InverseScaleChild divides child scales by the same
    /// factor.
    /// </summary>
    public float InspectScale = 3.0f;
    /// <summary>
    /// When set, IsAvailable is always true and UpdateBackside never shows the cooldown face.
    /// </summary>
    public bool OverrideAvailability;

    public Color NormalLabelColor;
    public Color MagicItemLabelColor;

    public bool IsAvailable
    {
        // In a match (GameInstance.Current set) a card is usable only through an instance whose
        // GUIUtil status is Available. Outside a match it must be held in the inventory as a
        // spell, magic item or scroll, and the `as` casts pass null for the two kinds that don't
        // match.
        get
        {
            if (this.OverrideAvailability)
                return true;

            if (GameInstance.Current != null)
                return this.ActionInstance != null && GUIUtil.GetStatus(this.ActionInstance) == ActionStatus.Available;
            else
                return this.ActionCard != null && (Game.Inventory.HasSpell(this.ActionCard as SpellCard) || Game.Inventory.HasMagicItem(this.ActionCard as MagicItemCard) || Game.Inventory.HasScroll(this.ActionCard as ScrollCard));
        }
    }

    public ActionCard SpellCard
    {
        // Only spells, scrolls and magic items yield their ActionCard; every other card type gives
        // null.
        get
        {
            if (Card != null)
                switch (Card.Type)
                {
                    case CardType.Spell:
                    case CardType.Scroll:
                    case CardType.MagicItem:
                        return ActionCard;
                }

            return null;
        }
    }

    /// <summary>
    /// Sibling index of this card under its parent, kept current by OnLayoutChanged.
    /// </summary>
    public int SlotIndex { get; private set; }

    /// <summary>
    /// Panel depth saved by RefreshTransform so Return can undo the depth of 1000 set by
    /// BringToFront.
    /// </summary>
    public int ZDepth { get; private set; }

    public bool IsSelected
    {
        // Selection lives on the parent GUICardList; with no list the card is never selected and
        // setting the value does nothing.
        get
        {
            if (this.CardList != null)
                return this.CardList.SelectedCard == this;

            return false;
        }
        set
        {
            // Deselecting only clears the list's selection when it points at this card, so another
            // card's selection is left alone.
            if (this.CardList != null)
                if (value)
                    this.CardList.SelectedCard = this;
                else if (this.CardList.SelectedCard == this)
                    this.CardList.SelectedCard = null;
        }
    }

    /// <summary>
    /// True while the local position is within one unit of DeckPosition.
    /// </summary>
    public bool IsInDeck { get { return Vector3.Distance(this.transform.localPosition, this.DeckPosition) < 1f; } }

    /// <summary>
    /// Looked up on every access with GetComponentInParent rather than cached.
    /// </summary>
    public GUICardList CardList { get { return this.GetComponentInParent<GUICardList>(); } }

    #endregion

    /// <summary>
    /// Shown only while inspected; Start hides it.
    /// </summary>
    public GameObject Tooltips;

    /// <summary>
    /// Lets RefreshTransform keep the first captured pose until forced or until Reset clears the
    /// flag.
    /// </summary>
    private bool _hasInitializedTransform;
    private bool _isLongPress;
    /// <summary>
    /// Press state: _isPressed while held, _lastPressed as the Time.time of the press, and
    /// _isLongPress once Update has turned the hold into an inspect.
    /// </summary>
    private bool _isPressed;
    private float _lastPressed;
    private UIPanel _panel;
    private UIScrollView _scrollView;
    private BoxCollider _boxCollider;
    /// <summary>
    /// Collider size before BringToFront enlarged it, restored by Return.
    /// </summary>
    private Vector3 _colliderSize;

    public void BringToFront()
    {
        // Depends on Start having cached _boxCollider and _panel.
        Tooltips.SetActive(true);

        // Make the collider absurdly large so we can damn well reset anywhere.
        _colliderSize = _boxCollider.size;
        // With a huge collider any later tap on the screen lands on this card, and OnPress then
        // returns it.
        _boxCollider.size = new Vector3(float.MaxValue, float.MaxValue);

        Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
        float offsetY = 0.5f;
        GUIWizardIndicatorItem wizardIndicator = GetComponentInChildren<GUIWizardIndicatorItem>();

        // An active wizard indicator child raises the target by half its height, expressed as a
        // fraction of screen height.
        if (wizardIndicator != null && wizardIndicator.isActiveAndEnabled)
            offsetY += wizardIndicator.Height / 2 / Screen.height;
            
        Vector3 center = cam.ViewportToWorldPoint(new Vector3(0.5f, offsetY, 0));
        // The viewport centre is converted into the parent's local space, the same space as
        // localPosition and the recorded Position and DeckPosition.
        center = transform.parent.InverseTransformPoint(center);

        SpringPosition.Begin(gameObject, center, 15);
        iTween.RotateTo(gameObject, Vector3.zero, 0.2f);

        if (_panel != null)
            _panel.depth = 1000;

        TweenScale.Begin(gameObject, 0.2f, Vector3.one * InspectScale);

        // A faded card is made opaque while inspected, and its faded alpha is stored for Return.
        // If the panel is already opaque, Alpha keeps its earlier value.
        if (_panel != null && _panel.alpha < 1)
        {
            Alpha = _panel.alpha;
            TweenAlpha.Begin(gameObject, 0.2f, 1);
        }

        // Each descendant widget's scale is divided by InspectScale while its pixel size and font
        // size are multiplied, so layout happens at the enlarged resolution.
        foreach (Transform child in transform)
            InverseScaleChild(child, true);

        var effects = EffectsList.GetComponentsInChildren<GUISpellEffectListItem>();
        
        foreach (var effect in effects)
            effect.Table.repositionNow = true;

        // Set last; this also returns any other card that was inspected.
        IsInspected = true;
    }

    public void Inspect()
    {
        // Does nothing for an empty slot or a card that is already inspected.
        if (IsInspected || Data == null)
            return;

        // Forced, so Return goes back to the exact pose the card had just before this inspect.
        RefreshTransform(true);

        // Hides the unavailable overlay and the cooldown face while enlarged; Return restores both
        // through UpdateAvailability and UpdateBackside.
        if (this.AvailabilityTexture != null)
            this.AvailabilityTexture.SetGameObjectActive(false);

        if (this.Backside != null)
            this.Backside.SetActive(false);

        if (this.BaseTexture != null)
            this.BaseTexture.SetGameObjectActive(true);

        BringToFront();
    }

    public override void OnLayoutChanged()
    {
        // Records the sibling index after the list rearranges its children.
        SlotIndex = transform.parent.GetChildIndex(transform);
    }

    public void OnPress(bool isPressed)
    {
        // While game UI input is disabled and no info box is open, presses are dropped and any
        // pending hold is cancelled.
        if (!GUIInfoBox.IsVisible && GameController.Current != null && !GameController.Current.UIInputEnabled)
        {
            _isPressed = false;
            _isLongPress = false;
            return;
        }

        _isPressed = isPressed;

        if (_isPressed)
            _lastPressed = Time.time;
        else
        {
            // A release after a long press does nothing more, because Update already inspected the
            // card.
            if (!_isLongPress)
                if (IsInspected)
                {
                    // Tapping an inspected card returns it. It goes to DeckPosition when the card
                    // is currently unselected, and to its pre-inspect Position when it is
                    // selected. The selection itself is not changed here.
                    bool selected = !IsSelected;

                    // Cards of an AI that is currently acting always go back to their pre-inspect
                    // Position.
                    if (ActionInstance != null && ActionInstance.Owner.IsActiveAI)
                        selected = false;

                    Return(returnToDeck: selected);
                }
                else
                    IsSelected = !IsSelected;
            // Clears hold tracking so the next press starts fresh.
            _lastPressed = 0;
            _isLongPress = false;
        }
    }

    public void Reset()
    {
        // Lets the next RefreshTransform capture a new pose, and drops any pending press.
        _hasInitializedTransform = false;
        _isLongPress = false;
        _isPressed = false;
        _lastPressed = 0;

        // Through the static setter this returns whatever card is inspected, not only this one.
        IsInspected = false;
    }

    public void Refresh()
    {
        // A slot with no data shows the empty-slot object instead of the card face.
        if (EmptySlotObject != null)
            EmptySlotObject.SetActive(Data == null);

        if (CardObject != null)
            CardObject.SetActive(Data != null);

        // Text and art are redrawn first; UpdateBackside runs last and may call Return for an
        // AI-owned inspected card.
        RefreshData();
        UpdateGlow();
        UpdateAvailability();
        UpdateBackside();
    }

    public void RefreshTransform(bool force = false)
    {
        // Captures only once unless force is true, so repeated calls don't overwrite the pose
        // recorded before an inspect.
        if (!_hasInitializedTransform || force)
        {
            Position = transform.localPosition;
            Rotation = transform.eulerAngles;

            // Inside a GUICardList the deck pose is not touched here.
            if (CardList == null)
            {
                DeckPosition = Position;
                DeckRotation = Rotation;
            }

            // Depth and alpha are captured only when a parent UIPanel was found in Start.
            if (_panel != null)
            {
                ZDepth = _panel.depth;
                Alpha = _panel.alpha;
            }

            _hasInitializedTransform = true;
        }
    }

    public void Return(bool scaleChildren = true, bool returnToDeck = true, bool immediate = false)
    {
        // Undoes BringToFront: hides tooltips, restores collider size and panel depth, and moves
        // back.
        Tooltips.SetActive(false);

        // Return to normal collider size
        _boxCollider.size = _colliderSize;

        if (_panel != null)
            _panel.depth = ZDepth;

        // returnToDeck picks DeckPosition/DeckRotation; otherwise the card goes to the pose
        // captured before inspecting.
        Vector3 position = returnToDeck ? DeckPosition : Position;
        Vector3 rotation = returnToDeck ? DeckRotation : Rotation;

        // immediate snaps the pose and unit scale at once, as OnDragStarted needs. Otherwise
        // spring, rotation, scale and alpha are animated back.
        if (immediate)
        {
            transform.localPosition = position;
            transform.localEulerAngles = rotation;
            transform.localScale = Vector3.one;
        }
        else
        {
            SpringPosition.Begin(gameObject, position, 15);
            iTween.RotateTo(gameObject, rotation, 0.5f);
            TweenScale.Begin(gameObject, 0.2f, Vector3.one);
            TweenAlpha.Begin(gameObject, 0.2f, Alpha);
        }

        // With scaleChildren false the children keep the scaling applied by BringToFront.
        if (scaleChildren)
        {
            foreach (Transform child in transform)
                InverseScaleChild(child, false);
        }

        var effects = EffectsList.GetComponentsInChildren<GUISpellEffectListItem>();

        foreach (var effect in effects)
            effect.Table.repositionNow = true;

        // Cleared before UpdateBackside, so that method's AI check does not call Return again.
        IsInspected = false;
        UpdateAvailability();
        UpdateBackside();
    }

    public void OnLocalize()
    {
        // Redraws text from localized sources when NGUI signals a language change.
        RefreshData();
    }

    protected override void OnDataChanged(object data)
    {
        // Cleared first, so unsupported or null data leaves every source null and Refresh shows
        // the empty slot.
        this.ContainerItem = null;
        this.Card = null;

        // Handlers on the previous instance are removed before replacing it; otherwise its events
        // would keep refreshing this card.
        if (this.ActionInstance != null)
        {
            this.ActionInstance.StateChanged -= OnStateChanged;
            this.ActionInstance.Owner.MovementStopped -= OnMovementStopped;
            this.ActionInstance.Player.PowerChanged -= OnPowerChanged;
        }

        this.ActionInstance = data as ActionInstance;

        if (this.ActionInstance != null)
        {
            this.ActionInstance.StateChanged += OnStateChanged;
            this.ActionInstance.Owner.MovementStopped += OnMovementStopped;
            this.ActionInstance.Player.PowerChanged += OnPowerChanged;

            // For an instance, Card is the instance's card; for a container item, Card is its
            // MagicItem.
            this.Card = this.ActionInstance.Card;
        }
        else if (data is Card)
            this.Card = data as Card;
        else if (data is ContainerItem)
        {
            this.ContainerItem = data as ContainerItem;
            this.Card = this.ContainerItem.MagicItem;
        }

        // A reused slot starts with no captured pose or press, and any inspected card is returned.
        Reset();
        Refresh();
    }
            
    private void InverseScaleChild(Transform objTransform, bool inverse)
    {
        // With InspectScale 3, entering inspect (inverse true) multiplies localScale by 0.333 and
        // width, height and font size by 3. For example, a 100x40 widget with font 20 becomes
        // 300x120 with font 60. Leaving reverses this, with sizes rounded to whole pixels.
        float scaleDownRatio = 1 / InspectScale;
        float sizeRatio = inverse ? InspectScale : scaleDownRatio;
        float scaleRatio = inverse ? scaleDownRatio : InspectScale;

        UIWidget widget = objTransform.GetComponent<UIWidget>();
        if (widget != null)
        {
            objTransform.transform.localScale *= scaleRatio;

            widget.width = Mathf.RoundToInt(widget.width * sizeRatio);
            widget.height = Mathf.RoundToInt(widget.height * sizeRatio);
        }

        UILabel label = objTransform.GetComponent<UILabel>();
        if (label != null)
        {
            label.fontSize = Mathf.RoundToInt(label.fontSize * sizeRatio);
        }

        // Recurses through every descendant, scaling each level's localScale.
        foreach (Transform child in objTransform.transform)
            InverseScaleChild(child, inverse);
    }

    private void UpdateAvailability()
    {
        // Inside a GUIScroll the card is greyed when the scroll is set and AvailableCount is 0,
        // and the overlay is kept invisible.
        if (GetComponentInParent<GUIScroll>() != null)
        {
            GUIScroll scroll = GetComponentInParent<GUIScroll>();
            this.gameObject.SetDesaturated(scroll != null && scroll.Scroll != null && scroll.AvailableCount == 0);

            if (this.AvailabilityTexture != null)
                AvailabilityTexture.alpha = 0;

            return;
        }

        if (this.ActionInstance != null || this.ActionCard != null)
        {
            // In game, the overlay fades to 0 when usable or to 0.5 when not. Out of game, the
            // whole card is desaturated instead.
            if (Game.IsIngame)
            {
                if (this.AvailabilityTexture != null)
                {
                    this.AvailabilityTexture.SetGameObjectActive(true);
                    TweenAlpha.Begin(this.AvailabilityTexture.gameObject, 0.25f, IsAvailable ? 0 : 0.5f);
                }
            }
            else
            {
                if (this.AvailabilityTexture != null)
                    AvailabilityTexture.alpha = 0;
                this.gameObject.SetDesaturated(!IsAvailable);
            }

            return;
        }

        // Cards without any action just fade the overlay out.
        if (this.AvailabilityTexture != null)
            TweenAlpha.Begin(this.AvailabilityTexture.gameObject, 0.25f, 0);
    }

    private void UpdateGlow()
    {
        if (Glow != null)
        {
            // Glows only for action instances whose lore is part of the current wind;
            // GameController.Current is read only in that case.
            bool isPartOfWind = ActionInstance != null && ActionInstance.Data.Lore.IsPartOfWind(GameController.Current.CurrentWindDirection);
            Glow.SetActive(isPartOfWind);

            if (isPartOfWind)
            {
                Color color = GUILoreData.ToColor(ActionInstance.Data.Lore);
                TweenColor tween = Glow.GetComponent<TweenColor>();

                // The tween pulses between a dark saturated shade (S 0.875, V 0.125) and a light
                // pale shade (S 0.125, V 0.875) of the lore colour, keeping its hue.
                ColorExtensions.HSV startHSV = ColorExtensions.ToHSV(color);
                startHSV.Saturation = 0.875f;
                startHSV.Value = 0.125f;

                ColorExtensions.HSV endHSV = ColorExtensions.ToHSV(color);
                endHSV.Saturation = 0.125f;
                endHSV.Value = 0.875f;

                tween.from = startHSV.ToColor();
                tween.to = endHSV.ToColor();
            }
        }
    }

    private void UpdateBackside()
    {
        // Only action instances have a cooldown face; everything else hides it.
        if (this.ActionInstance == null)
        {
            if (this.Backside != null)
                this.Backside.SetActive(false);

            return;
        }

        bool showCooldown = ActionInstance.State == ActionState.Cooldown;

        if (OverrideAvailability)
            showCooldown = false;

        // An inspected card owned by an acting AI goes back to its pre-inspect pose without
        // undoing child scaling.
        if (ActionInstance.Owner.IsActiveAI && IsInspected)
            Return(scaleChildren: false, returnToDeck: false);

        if (this.Backside != null)
        {
            if (!showCooldown)
                this.Backside.SetActive(false);
            else
            {
                this.Backside.SetActive(true);
                // Spins the backside a full turn about Y as it appears.
                TweenRotation.Begin(this.Backside.gameObject, 0.4f, Quaternion.Euler(Vector3.up * 360));
            }
        }

        if (CooldownLabel != null)
            CooldownLabel.text = string.Format("{0}", ActionInstance.ReadyInTurns);

        if (this.BaseTexture != null)
            this.BaseTexture.SetGameObjectActive(!showCooldown);
    }

    private void OnMovementStopped(UnitInstance unitInstance)
    {
        Refresh();
    }

    private void OnPowerChanged(PlayerInstance player, int power)
    {
        // Refreshes only for instance-backed cards.
        if (ActionInstance == null)
            return;

        Refresh();
    }

    private void OnStateChanged(ActionInstance action, ActionState state)
    {
        // Ready and Cooldown redraw the backside; Performing hides the unavailable overlay while
        // the action runs.
        switch (state)
        {
            case ActionState.Ready:
                UpdateBackside();
                break;
            case ActionState.Performing:
                if (this.AvailabilityTexture != null)
                    this.AvailabilityTexture.SetGameObjectActive(false);
                break;
            case ActionState.Cooldown:
                UpdateBackside();
                if (this.AvailabilityTexture != null)
                    this.AvailabilityTexture.SetGameObjectActive(true);
                break;
            default:
                break;
        }
    }

    private void RefreshData()
    {
        // Hidden up front and re-enabled below only for magic items.
        this.ContainerOverlaySprite.SetGameObjectActive(false);

        // A grand magic instance uses the cataclysm art whatever its card type.
        if (this.ActionInstance != null && this.ActionInstance.IsGrandMagicAction)
        {
            BaseTexture.sprite2D = CataclysmSprite;
            SetLabelsColor(NormalLabelColor);
        }
        else if (this.Card != null)
        {
            var labelColor = NormalLabelColor;

            // Card types without a case here keep whatever base sprite is already set.
            switch (Card.Type)
            {
                case CardType.Spell:
                    BaseTexture.sprite2D = SpellSprite;
                    break;
                case CardType.Scroll:
                    BaseTexture.sprite2D = ScrollSprite;
                    break;
                case CardType.MagicItem:
                    BaseTexture.sprite2D = MagicItemSprite;
                    labelColor = MagicItemLabelColor;
                    break;
                case CardType.Consumable:
                    BaseTexture.sprite2D = ConsumableSprite;
                    break;
            }

            SetLabelsColor(labelColor);
        }
        else if (this.ContainerItem != null)
        {
            BaseTexture.sprite2D = MagicItemSprite;
            SetLabelsColor(MagicItemLabelColor);
        }

        // A magic item is either a container item or a MagicItem card. Mythic gets the mythic
        // overlay; every other rarity gets the legendary one.
        bool isMagicItem = this.ContainerItem != null || (this.Card != null && this.Card.Type == CardType.MagicItem);

        if (isMagicItem)
        {
            ItemRarity rarity = GetItemRarity();
            ContainerOverlaySprite.sprite2D = rarity == ItemRarity.Mythic ? MythicContainerOverlay : LegendaryContainerOverlay;
        }

        ContainerOverlaySprite.SetGameObjectActive(isMagicItem);

        RefreshTypeLabel();

        TitleLabel.text     = GetTitleText();
        Texture.mainTexture = GetPreviewImage();

        // Consumables don't have rarities
        if (Card is ConsumableCard)
        {
            Texture.depth = BaseTexture.depth + 1;
            BorderSprite.sprite2D = ConsumableBorderSprite;
        }
        else 
        {
            Texture.depth = BaseTexture.depth + 1;
            // Common uses the common border, Rare and Epic share the legendary border, and
            // Legendary uses the fabled border.
            switch (GetRarity())
            {
                case CardRarity.Common:
                    BorderSprite.sprite2D = CommonBorderSprite;
                    break;
                case CardRarity.Rare:
                case CardRarity.Epic:
                    BorderSprite.sprite2D = LegendaryBorderSprite;
                    break;
                case CardRarity.Legendary:
                    BorderSprite.sprite2D = FabledBorderSprite;
                    break;
            }
        }

        Description.text = GetDescriptionText();
        // The description panel is hidden when there is no text.
        DescriptionBackground.enabled = !string.IsNullOrEmpty(Description.text);
        TitleBannerSprite.color = GetTitleBannerCollor();

        if (ActionData != null)
        {
            CostSprite.sprite2D = ActionData.CostCurrency == CurrencyType.Warpstone ? WarpstoneCostSprite : PowerCostSprite;
            // Card power cost wins over the data's Cost; the range label shows Speed.
            CostLabel.text = string.Format("{0}", ActionCard != null ? ActionCard.PowerCost : ActionData.Cost);
            RangeLabel.text = string.Format("{0}", ActionData.Speed);
            RangeSprite.sprite2D = ActionData.Targeting.IsSet(ActionTargeting.LOS) ? LineOfSightSprite : FreeTargetingSprite;

            RefreshTypeSprite();

            // Arena patterns show infinity, Adjacent shows PatternRange, and any other pattern
            // shows SplashRange.
            if (this.ActionData.Pattern == ActionPattern.Arena)
                TargetLabel.text = "∞";
            else
            {
                int patternRange = this.ActionData.Pattern == ActionPattern.Adjacent ? this.ActionData.PatternRange : this.ActionData.SplashRange;
                TargetLabel.text = string.Format("{0}", patternRange);
            }
            
            int durationTime;

            // Turns are halved with integer division, so a DurationTime of 5 shows 2. Rounds show
            // as-is, and other kinds show 0.
            switch (ActionData.Duration)
            {
                case ActionDuration.Turns:
                    durationTime = this.ActionData.DurationTime / 2;
                    break;
                case ActionDuration.Rounds:
                    durationTime = this.ActionData.DurationTime;
                    break;
                default:
                    durationTime = 0;
                    break;
            }

            // Starts as safe and becomes unsafe when a damage action can hit allied monsters,
            // wizards or spellcasters. Each action uses its own targets when OverrideTargets is
            // set, otherwise the action's targets.
            TargetSprite.sprite2D = FriendlyFireSafeSprite;

            foreach (EffectAction effectAction in ActionData.Effect.DirectActions)
            {
                var targets = effectAction.OverrideTargets ? effectAction.Targets : ActionData.Targets;

                if (effectAction.Type == EffectActionType.Damage && targets.IsAnySet(ActionTargets.AlliedMonster | ActionTargets.AlliedWizard | ActionTargets.AlliedSpellcaster))
                {
                    TargetSprite.sprite2D = FriendlyFireUnsafeSprite;
                    break;
                }
            }

            // Splash actions are checked only when there is a splash radius and no direct action
            // already marked the card unsafe.
            if (this.ActionData.SplashRange > 0 && TargetSprite.sprite2D != FriendlyFireUnsafeSprite)
            {
                foreach (EffectAction effectAction in ActionData.Effect.SplashActions)
                {
                    var targets = effectAction.OverrideTargets ? effectAction.Targets : ActionData.Targets;

                    if (effectAction.Type == EffectActionType.Damage && targets.IsAnySet(ActionTargets.AlliedMonster | ActionTargets.AlliedWizard | ActionTargets.AlliedSpellcaster))
                    {
                        TargetSprite.sprite2D = FriendlyFireUnsafeSprite;
                        break;
                    }
                }
            }

            DurationLabel.text = string.Format("{0}", durationTime);
            DurationLabel.enabled = ActionData.Duration != ActionDuration.Permanent;
            DurationPermanentLabel.enabled = ActionData.Duration == ActionDuration.Permanent;

            List<EffectAction> effectActions = ActionData.Effect.DirectActions;

            // Splash actions are merged in unless an action of the same Type is already listed.
            foreach (EffectAction splashAction in ActionData.Effect.SplashActions)
            {
                if (effectActions.Any(e => e.Type == splashAction.Type))
                    continue;

                effectActions.Add(splashAction);
            }

            List<GUISpellEffect> spellEffects = new List<GUISpellEffect>();

            foreach (EffectAction effect in effectActions)
            {
                spellEffects.Add(new GUISpellEffect() { EffectActionType = effect.Type, ActionType = ActionData.Type, Effect = effect, DamageType = ActionData.DamageType });

                // A blast with its Damage flag set also gets a separate Damage entry, so one blast
                // can show two rows.
                if (effect.Type == EffectActionType.Blast)
                {
                    EffectActionBlast blast = (EffectActionBlast)effect;

                    if (blast.Damage)
                        spellEffects.Add(new GUISpellEffect() { EffectActionType = EffectActionType.Damage, ActionType = ActionData.Type, Effect = effect, DamageType = ActionData.DamageType });
                }
            }

            EffectsList.UpdateList(spellEffects);
        }
        else
        {
            DurationLabel.enabled = false;
            DurationPermanentLabel.enabled = false;

            // Without action data only container items fill the effects list, with their item
            // data.
            if (this.ContainerItem != null)
            {
                var dataList = new List<ContainerItemData>() { this.ContainerItem.Data };
                EffectsList.UpdateList(dataList);
            }
        }

        RefreshStrengthLabel();
       
        // Determine stats visibility
        bool hasStats = ActionData != null;

        CostLabel.enabled       = hasStats;
        CostSprite.enabled      = hasStats;
        RangeLabel.enabled      = hasStats;
        RangeSprite.enabled     = hasStats;
        StrengthLabel.enabled   = hasStats;
        TypeSprite.enabled      = hasStats;
        TargetLabel.enabled     = hasStats;
        TargetSprite.enabled    = hasStats;
        DurationSprite.enabled  = hasStats;
        EffectsList.SetGameObjectActive(hasStats || this.ContainerItem != null);
    }

    private void RefreshTypeSprite()
    {
        if (ActionData == null)
        {
            TypeSprite.sprite2D = null;
            return;
        }

        // Each primary type has a boosted variant, chosen when current strength exceeds the base
        // strength; other types show no icon.
        switch (ActionData.PrimaryType)
        {
            case ActionPrimaryType.HarmMagic:
                TypeSprite.sprite2D = this.IsStrengthBoosted() ? MagicDamageBoostedSprite : MagicDamageSprite;
                break;
            case ActionPrimaryType.HarmPhysical:
                TypeSprite.sprite2D = this.IsStrengthBoosted() ? PhysicalDamageBoostedSprite : PhysicalDamageSprite;
                break;
            case ActionPrimaryType.HarmRanged:
                TypeSprite.sprite2D = this.IsStrengthBoosted() ? RangedDamageBoostedSprite : RangedDamageSprite;
                break;
            case ActionPrimaryType.Augment:
                TypeSprite.sprite2D = this.IsStrengthBoosted() ? AugmentBoostedSprite : AugmentSprite;
                break;
            case ActionPrimaryType.Hex:
                TypeSprite.sprite2D = this.IsStrengthBoosted() ? HexBoostedSprite : HexSprite;
                break;
            default:
                TypeSprite.sprite2D = null;
                break;
        }
    }

    private void RefreshStrengthLabel()
    {
        StrengthLabel.text = string.Format("{0}", GetStrength());
    }

    private void RefreshTypeLabel()
    {
        if (this.TypeLabel == null)
            return;

        // Ability and consumable cards take fixed keys, and harm actions split on line of sight.
        // Other actions look up a key built from the enum's numeric value, so a type of 3 reads
        // "ACTION_TYPE_3". The result is upper-cased.
        if (this.Card is AbilityCard)
            this.TypeLabel.text = Localization.Get("CARD_TEXT_ABILITY");
        else if (this.Card is ConsumableCard)
            this.TypeLabel.text = Localization.Get("CARD_TEXT_CONSUMABLE");
        else if (ActionData != null)
        {
            switch (ActionData.Type)
            {
                case ActionType.Harm:
                    if (ActionData.Targeting.IsSet(ActionTargeting.LOS))
                        this.TypeLabel.text = Localization.Get("CARD_TEXT_MAGIC_MISSILE");
                    else
                        this.TypeLabel.text = Localization.Get("CARD_TEXT_DIRECT_DAMAGE");
                    break;
                default:
                    this.TypeLabel.text = Localization.Get(string.Format("ACTION_TYPE_{0}", (int)ActionData.Type));
                    break;
            }
        }
        else if (this.ActionCard != null)
            this.TypeLabel.text = Localization.Get(string.Format("CARD_TYPE_{0}", (int)this.ActionCard.Type));
        else if (this.ContainerItem != null)
            this.TypeLabel.text = Localization.Get("CARD_TYPE_CONTAINER");
        else
            this.TypeLabel.text = string.Empty;

        this.TypeLabel.text = this.TypeLabel.text.ToUpper();
    }

    private void SetLabelsColor(Color color)
    {
        TypeLabel.color = color;
        Description.color = color;
        // The description background takes the inverted colour at full opacity for contrast.
        DescriptionBackground.color = color.Invert();
        DescriptionBackground.alpha = 1;

        // Includes inactive labels, so hidden effect rows are coloured too.
        UILabel[] labels = EffectsList.GetComponentsInChildren<UILabel>(true);

        foreach (var label in labels)
            label.color = color;
    }

    private void OnCreatureMovenodesChanged(GameController gameController, CreatureInstance creatureInstance)
    {
        Refresh();
    }

    private void OnTurnStarted(GameController gameController)
    {
        Refresh();
    }

    private void OnUnitKilled(GameController gameController, UnitInstance unit)
    {
        Refresh();
    }

    private void OnCreaturePushed(GameController gameController, CreatureInstance creature, NavNode fromNode)
    {
        Refresh();
    }

    private void OnArenaActivated(Arena arena)
    {
        Refresh();
    }

    /// <summary>
    /// A wind change only affects glow, boosted type icon and strength, so a full Refresh is not
    /// needed.
    /// </summary>
    private void OnWindDirectionChanged(GameController controller, WindsOfMagic wind)
    {
        UpdateGlow();
        RefreshTypeSprite();
        RefreshStrengthLabel();
    }

    private void OnSelectedMoveNodeChanged(GameController controller, NavNode node)
    {
        // Ignored unless the local human is taking the current turn.
        if (!controller.CurrentPlayer.IsLocalHuman)
            return;

        UpdateAvailability();
    }

    private void OnDragFinished()
    {
        if (!this.enabled)
            return;

        if (this.collider != null)
            this.collider.enabled = true;
    }

    private void OnDragStarted()
    {
        if (!this.enabled)
            return;

        // Disabling the collider during a scroll drag stops the card reacting to the press; Update
        // also drops a held press while it is disabled.
        if (this.collider != null)
            this.collider.enabled = false;

        this._isPressed = false;
        this._isLongPress = false;

        // An inspected card snaps back to the deck at once so the list can scroll.
        if (IsInspected)
            Return(returnToDeck: true, immediate: true);
    }

    private void OnInventoryWarpstonesChanged(PlayerInventory inventory, int change)
    {
        Refresh();
    }

    private int GetStrength()
    {
        // Live instance strength first, then the card's, otherwise 0.
        return (ActionInstance != null ? ActionInstance.Strength : ActionCard != null ? ActionCard.Strength : 0);
    }

    private bool IsStrengthBoosted()
    {
        if (ActionData == null)
            return false;

        var strength = GetStrength();

        // For example, an instance strength of 5 against a data strength of 3 counts as boosted.
        return strength > ActionData.Strength;
    }

    private CardRarity GetRarity()
    {
        // Card rarity wins, then spell rarity. Container items map Legendary to Epic and Mythic to
        // Legendary, and anything else falls to Common.
        if (Card != null)
            return Card.Rarity;
        else if (ActionData != null)
            return ActionData.SpellRarity;
        else if (ContainerItem != null)
            switch (ContainerItem.Data.Rarity)
            {
                case ItemRarity.Legendary:
                    return CardRarity.Epic;
                case ItemRarity.Mythic:
                    return CardRarity.Legendary;
            }

        return CardRarity.Common;
    }

    private ItemRarity GetItemRarity()
    {
        // Reverse mapping for overlays: Common and Rare cards become Common items, Epic becomes
        // Legendary, and Legendary becomes Mythic.
        if (ContainerItem != null)
            return ContainerItem.Data.Rarity;
        else if (Card != null)
            switch (Card.Rarity)
            {
                case CardRarity.Common:
                case CardRarity.Rare:
                    return ItemRarity.Common;
                case CardRarity.Epic:
                    return ItemRarity.Legendary;
                case CardRarity.Legendary:
                    return ItemRarity.Mythic;
            }

        return ItemRarity.Common;
    }

    private string GetTitleText()
    {
        // Card first, then action data, then container item, so card text overrides action text.
        if (Card != null)
            return Card.Name;
        else if (ActionData != null)
            return ActionData.Name;
        else if (ContainerItem != null)
            return ContainerItem.Data.Name;

        return string.Empty;
    }

    private string GetDescriptionText()
    {
        if (Card != null)
            return Card.Description;
        else if (ActionData != null)
            return ActionData.Description;
        else if (ContainerItem != null)
            return ContainerItem.Data.Description;

        return string.Empty;
    }

    private Texture GetPreviewImage()
    {
        if (Card != null)
            return Card.Image;
        else if (ActionData != null)
            return ActionData.PreviewImage;
        else if (ContainerItem != null)
            return ContainerItem.Data.PreviewImage;

        return null;
    }

    private Color GetTitleBannerCollor()
    {
        // Magic items with no allowed wind (0) use the magic item label colour; otherwise the wind
        // value is cast to a lore for its colour.
        if (Card != null && Card.Type == CardType.MagicItem)
        {
            var magicItemCard = (MagicItemCard)Card;

            if (magicItemCard.AllowedWind == 0)
                return MagicItemLabelColor;

            return GUILoreData.ToColor((LoresOfMagic)magicItemCard.AllowedWind);
        }
        else if (ContainerItem != null)
        {
            if (ContainerItem.Data.Wind == 0)
                return MagicItemLabelColor;

            return GUILoreData.ToColor((LoresOfMagic)ContainerItem.Data.Wind);
        }
        else if (ActionData != null)
            return GUILoreData.ToColor(ActionData.Lore);

        return GUILoreData.ToColor(LoresOfMagic.None);
    }
    
    #region Engine Inherited Methods

    public void Start()
    {
        Alpha = 1;
        _panel = this.GetComponentInParent<UIPanel>();
        // The cast throws if the collider is not a BoxCollider, and BringToFront and Return rely
        // on it.
        _boxCollider = (BoxCollider)collider;
        _colliderSize = _boxCollider.size;

        RefreshTransform();

        _scrollView = this.GetComponentInParent<UIScrollView>();

        if (_scrollView != null)
        {
            _scrollView.onDragStarted += OnDragStarted;
            _scrollView.onDragFinished += OnDragFinished;
        }
        
        // Outside a GUICardList the starting pose is the deck pose.
        if (this.CardList == null)
        {
            this.DeckPosition = this.transform.localPosition;
            this.DeckRotation = this.transform.localEulerAngles;
        }

        Arena.ArenaActivated += OnArenaActivated;

        // Game events are subscribed only if a GameController exists when the card starts.
        if (GameController.Current != null)
        {
            GameController.Current.SelectedMoveNodeChanged += OnSelectedMoveNodeChanged;
            GameController.Current.WindDirectionChanged += OnWindDirectionChanged;
            GameController.Current.TurnStarted += OnTurnStarted;
            GameController.Current.CreatureMoveNodesChanged += OnCreatureMovenodesChanged;
            GameController.Current.UnitKilled += OnUnitKilled;
            GameController.Current.CreaturePushed += OnCreaturePushed;
        }

        Game.Inventory.WarpstonesChanged += OnInventoryWarpstonesChanged;

        Tooltips.SetActive(false);
    }

    public void OnDestroy()
    {
        Arena.ArenaActivated -= OnArenaActivated;

        if (GameController.Current != null)
        {
            GameController.Current.SelectedMoveNodeChanged -= OnSelectedMoveNodeChanged;
            GameController.Current.WindDirectionChanged -= OnWindDirectionChanged;
            GameController.Current.TurnStarted -= OnTurnStarted;
            GameController.Current.CreatureMoveNodesChanged -= OnCreatureMovenodesChanged;
            GameController.Current.UnitKilled -= OnUnitKilled;
            GameController.Current.CreaturePushed -= OnCreaturePushed;
        }

        // Every subscription made in Start, and the instance hooks from OnDataChanged, are removed
        // here.
        if(Game.Inventory != null)
            Game.Inventory.WarpstonesChanged -= OnInventoryWarpstonesChanged;

        if (this.ActionInstance != null)
        {
            this.ActionInstance.StateChanged -= OnStateChanged;
            this.ActionInstance.Owner.MovementStopped -= OnMovementStopped;
            this.ActionInstance.Player.PowerChanged -= OnPowerChanged;
        }

        if (_scrollView != null)
        {
            _scrollView.onDragStarted -= OnDragStarted;
            _scrollView.onDragFinished -= OnDragFinished;
        }
    }

    public void Update()
    {
        if (!GUIInfoBox.IsVisible && GameController.Current != null && !GameController.Current.UIInputEnabled)
        {
            _isPressed = false;
            _isLongPress = false;
            return;
        }

        if (_isPressed)
        {
            // A press is dropped if the collider was disabled, such as by a scroll drag.
            if (this.collider != null && !this.collider.enabled)
                _isPressed = false;

            // With the 0.4 threshold, a press at Time.time 10.0 inspects on the first frame at or
            // after 10.4, and _isLongPress stops it repeating.
            if (!_isLongPress && Time.time >= _lastPressed + LongPressThresHold)
            {
                _isLongPress = true;

                Inspect();
            }
        }
    }

    #endregion
}
