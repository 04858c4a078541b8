/*
 * Resizes a small card tile to any width and height by stretching and shifting its child widgets
 * relative to their prefab layout. When isArrange is set, Start first snapshots the original size,
 * positions and scales. Arrange then computes every new value from those snapshots. Click and
 * InfoClick are raised from OnClick and OnInfoClick. Content holds an arbitrary payload.
 */
using System;
using UnityEngine;

public class SmallInfoCardController : MonoBehaviour {
	public float width;
	public float height;
	public UISlicedSprite border;
	public UISprite cardSprite;
	public UISprite lockSprite;
	public UISprite gradientTint;
	public UISprite shadowGradientTint;
	public UISlicedSprite topBG;
    public IconTextFieldController priceItem;
    public IconTextFieldController titleItem;
    public GameObject topPanel;
    public GameObject infoBtn;
    public GameObject newBtn;
	public UISlicedSprite checkSprite;

	public bool isArrange;
	public bool SetUpdateHash;

	/// <summary>
	/// Snapshots of the prefab layout taken by UpdateHash; Arrange reads only these, not the
	/// current transforms.
	/// </summary>
	private float _widthHash;
	private float _heightHash;
	private Vector3 _titleItemPositionHash;
    private Vector3 _topPanelPositionHash;
	private Vector3 _cardSpritePositionHash;
	private Vector3 _gradientTintPositionHash;
	private Vector3 _infoBtnPositionHash;
	private Vector3 _priceItemPositionHash;
	private Vector3 _shadowGradientTintPositionHash;

	private Vector3 _gradientTintScaleHash;
	private Vector3 _titleItemBGScaleHash;
	private Vector3 _topBGScaleHash;
	private Vector3 _cardSpriteScaleHash;
	private Vector3 _shadowGradientTintScaleHash;

    public event EventHandler Click;
    public event EventHandler InfoClick;

    public object Content {get; set;}

	void Start()
	{
		// UpdateHash must come first, because Arrange computes every value from the captured
		// originals, which would otherwise still be zero.
		if (isArrange) {
			UpdateHash();
			Arrange();
		}
	}

	private void OnClick() {
		if (Click != null) 
			Click(this, EventArgs.Empty);
	}

	private void OnInfoClick() {
		if (InfoClick != null) 
			InfoClick(this, EventArgs.Empty);
	}

	private void UpdateHash() {
		_widthHash = width;
		_heightHash = height;

		_titleItemPositionHash = titleItem.transform.localPosition;
        _topPanelPositionHash = topPanel.transform.localPosition;
		_cardSpritePositionHash = cardSprite.transform.localPosition;
		_gradientTintPositionHash = gradientTint.transform.localPosition;
		_infoBtnPositionHash = infoBtn.transform.localPosition;
		_priceItemPositionHash = priceItem.transform.localPosition;
		_shadowGradientTintPositionHash = shadowGradientTint.transform.localPosition;

		_gradientTintScaleHash = gradientTint.transform.localScale;
		_titleItemBGScaleHash = titleItem.bg.transform.localScale;
		_topBGScaleHash = topBG.transform.localScale;
		_cardSpriteScaleHash = cardSprite.transform.localScale;
		_shadowGradientTintScaleHash = shadowGradientTint.transform.localScale;
	}

	private void Arrange() {
		border.transform.localScale = new Vector3(width, height, 1);
	
		// Widths keep their original margin to the border, so a prefab 200 wide with 180-wide
		// artwork, resized to 160, gives artwork 140. The artwork height scales by its aspect
		// ratio, so an original 180x240 becomes 140 x (240 + 1.333 * -40), about 186.7.
		float cardWidth = width - (_widthHash - _cardSpriteScaleHash.x);
		cardSprite.transform.localScale = new Vector3(cardWidth, _cardSpriteScaleHash.y + (_cardSpriteScaleHash.y / _cardSpriteScaleHash.x) * (cardWidth - _cardSpriteScaleHash.x), 1);
		gradientTint.transform.localScale = new Vector3(width - (_widthHash - _gradientTintScaleHash.x), _gradientTintScaleHash.y, 1);
		titleItem.bg.transform.localScale = new Vector3(width - (_widthHash - _titleItemBGScaleHash.x), _titleItemBGScaleHash.y, 1);
		topBG.transform.localScale = new Vector3(width - (_widthHash - _topBGScaleHash.x), _topBGScaleHash.y, 1);
		shadowGradientTint.transform.localScale = new Vector3(width - (_widthHash - _shadowGradientTintScaleHash.x), _shadowGradientTintScaleHash.y, 1);

		// offsetHeight is half the shrinkage. Elements above center move down by it and elements
		// at or below center move up. For example, height 300 to 260 gives 20, so a title at y 120
		// moves to 100.
		float offsetHeight = (_heightHash - height)/2;
        // The artwork also moves by half its own height change, folded into the same up-or-down
        // rule.
        float deltaScaleY = (cardSprite.transform.localScale.y - _cardSpriteScaleHash.y)/2;
		cardSprite.transform.localPosition = new Vector3(_cardSpritePositionHash.x, (_cardSpritePositionHash.y > 0) ? (_cardSpritePositionHash.y - (offsetHeight + deltaScaleY)) : (_cardSpritePositionHash.y + (offsetHeight + deltaScaleY)), _cardSpritePositionHash.z);
		titleItem.transform.localPosition = new Vector3(_titleItemPositionHash.x, (_titleItemPositionHash.y > 0) ? (_titleItemPositionHash.y - offsetHeight) : (_titleItemPositionHash.y + offsetHeight), _titleItemPositionHash.z);
        topPanel.transform.localPosition = new Vector3(_topPanelPositionHash.x, (_topPanelPositionHash.y > 0) ? (_topPanelPositionHash.y - offsetHeight) : (_topPanelPositionHash.y + offsetHeight), _topPanelPositionHash.z);
		gradientTint.transform.localPosition = new Vector3(_gradientTintPositionHash.x, (_gradientTintPositionHash.y > 0) ? (_gradientTintPositionHash.y - offsetHeight) : (_gradientTintPositionHash.y + offsetHeight), _gradientTintPositionHash.z);
		shadowGradientTint.transform.localPosition = new Vector3(_shadowGradientTintPositionHash.x, (_shadowGradientTintPositionHash.y > 0) ? (_shadowGradientTintPositionHash.y - offsetHeight) : (_shadowGradientTintPositionHash.y + offsetHeight), _shadowGradientTintPositionHash.z);

		// Horizontal anchors move outward by half the width growth. Width 200 to 240 moves an info
		// button at x 80 to 100 and a price item at x -60 to -80.
		float offsetWidth = (width - _widthHash)/2;
		infoBtn.transform.localPosition = new Vector3((_infoBtnPositionHash.x > 0) ? (_infoBtnPositionHash.x + offsetWidth) : (_infoBtnPositionHash.x - offsetWidth), _infoBtnPositionHash.y, _infoBtnPositionHash.z);
		priceItem.transform.localPosition = new Vector3((_priceItemPositionHash.x > 0) ? (_priceItemPositionHash.x + offsetWidth) : (_priceItemPositionHash.x - offsetWidth), _priceItemPositionHash.y, _priceItemPositionHash.z);
	}
}
