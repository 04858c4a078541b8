// Stands in for NGUI 2.x: the widgets (UIWidget, UILabel, UISprite, UISlicedSprite, UIFilledSprite, UITexture); they hold their state and draw nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Material mMat;
	[SerializeField] protected Texture mTex;
	protected bool mChanged = true;
	Transform mTrans;

	public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; mChanged = true; } } }
	public float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; color = c; } }
	public Pivot pivot { get { return mPivot; } set { if (mPivot != value) { mPivot = value; mChanged = true; } } }
	public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; mChanged = true; } } }
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public virtual Material material { get { return mMat; } set { mMat = value; mChanged = true; } }
	public virtual Texture mainTexture { get { return mTex != null ? mTex : (material != null ? material.mainTexture : null); } set { mTex = value; mChanged = true; } }

	// Size in local units before the transform's scale; the corners follow the pivot.
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	public virtual void MarkAsChanged() { mChanged = true; }

	public virtual void MakePixelPerfect()
	{
		// This stub only rounds the x and y position. NGUI also rounds the scale and shifts
		// odd-sized widgets by half a pixel, depending on the pivot.
		Vector3 pos = cachedTransform.localPosition;
		cachedTransform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
		MarkAsChanged();
	}
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow, Outline }

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mLineWidth;
	[SerializeField] int mMaxLineCount;
	public bool supportEncoding = true;
	public UIFont.SymbolStyle symbolStyle = UIFont.SymbolStyle.None;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;

	public UIFont font { get { return mFont; } set { if (mFont != value) { mFont = value; mChanged = true; } } }
	public string text { get { return mText; } set { if (value != null && mText != value) { mText = value; mChanged = true; } } }
	public int lineWidth { get { return mLineWidth; } set { if (mLineWidth != value) { mLineWidth = value; mChanged = true; } } }
	public int maxLineCount { get { return mMaxLineCount; } set { if (mMaxLineCount != value) { mMaxLineCount = value; mChanged = true; } } }
	public bool multiLine { get { return mMaxLineCount != 1; } set { maxLineCount = value ? 0 : 1; } }

	// The text as printed: wrapped to lineWidth (in pixels, divided by the label's scale into font units).
	public string processedText
	{
		get
		{
			float scale = cachedTransform.localScale.x;
			if (mFont == null || (mLineWidth <= 0 && mMaxLineCount <= 0) || scale == 0f) return mText;
			string s;
			mFont.WrapText(mText, out s, mLineWidth > 0 ? mLineWidth / scale : 100000f, 100000f, mMaxLineCount, supportEncoding, symbolStyle);
			return s;
		}
	}

	public override Vector2 relativeSize { get { return mFont == null ? Vector2.one : mFont.CalculatePrintedSize(processedText, supportEncoding, symbolStyle); } }

	public override void MakePixelPerfect()
	{
		if (mFont != null && mFont.size > 0)
		{
			Vector3 s = cachedTransform.localScale;
			cachedTransform.localScale = new Vector3(mFont.size, mFont.size, s.z);
		}
		base.MakePixelPerfect();
	}
}

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas { get { return mAtlas; } set { if (mAtlas != value) { mAtlas = value; mChanged = true; } } }
	public string spriteName { get { return mSpriteName; } set { if (mSpriteName != value) { mSpriteName = value; mChanged = true; } } }
	public UIAtlas.Sprite sprite { get { return mAtlas != null && !string.IsNullOrEmpty(mSpriteName) ? mAtlas.GetSprite(mSpriteName) : null; } }
	public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : base.material; } set { base.material = value; } }

	public Rect outerUV { get { return ToUV(sprite != null ? sprite.outer : new Rect(0f, 0f, 0f, 0f)); } }

	protected Rect ToUV(Rect r)
	{
		Texture tex = mAtlas != null ? mAtlas.texture : null;
		if (tex == null || tex.width == 0 || tex.height == 0 || mAtlas.coordinates == UIAtlas.Coordinates.TexCoords) return r;
		return new Rect(r.x / tex.width, 1f - r.yMax / tex.height, r.width / tex.width, r.height / tex.height);
	}

	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = sprite;
		if (sp != null && sp.outer.width > 0f && sp.outer.height > 0f && mAtlas.coordinates == UIAtlas.Coordinates.Pixels)
		{
			Vector3 s = cachedTransform.localScale;
			cachedTransform.localScale = new Vector3(Mathf.Round(sp.outer.width), Mathf.Round(sp.outer.height), s.z);
		}
		base.MakePixelPerfect();
	}
}

public class UISlicedSprite : UISprite
{
	public Rect innerUV { get { return ToUV(sprite != null ? sprite.inner : new Rect(0f, 0f, 0f, 0f)); } }

	// Left, bottom, right and top widths of the sprite's frame, in pixels.
	public Vector4 border
	{
		get
		{
			UIAtlas.Sprite sp = sprite;
			if (sp == null) return Vector4.zero;
			Rect o = sp.outer, i = sp.inner;
			return new Vector4(i.xMin - o.xMin, o.yMax - i.yMax, o.xMax - i.xMax, i.yMin - o.yMin);
		}
	}
}

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { value = Mathf.Clamp01(value); if (mFillAmount != value) { mFillAmount = value; mChanged = true; } } }
}

public class UITexture : UIWidget
{
	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null && tex.width > 0 && tex.height > 0) cachedTransform.localScale = new Vector3(tex.width, tex.height, cachedTransform.localScale.z);
		base.MakePixelPerfect();
	}
}
