/*
 * XML-serialized data for context offers and the triggers that show them: fields marked
 * XmlAttribute map to attributes, and the arrays map to offers/offer and triggers/trigger
 * elements. ContextOfferTrigger turns its startLevel and endLevel keys into level indexes through
 * ResourceManager the first time they are read and caches the result. OfferSL works out an expiry
 * time from shopTime, and ContextOffersSL looks up an offer by card key.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.utils.xml;
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.appstore
{
  public class OfferTrigger
  {
    [XmlAttribute]
    public String levels = null;

    [XmlAttribute]
    public Cards cardKey;
  }

  public class ContextOfferTrigger
  {
    [XmlAttribute]
    public ContextTriggerTypes type;

    /// <summary>
    /// XmlSerializer builds the object with its default constructor, so these initial values stay
    /// in place when the attribute is missing.
    /// </summary>
    [XmlAttribute]
    public Cards cardKey = Cards.None;

    [XmlAttribute]
    public CardCategories cardCategory = CardCategories.None;

    [XmlAttribute]
    public int rg = -1;

    [XmlAttribute]
    public String startLevel = null;

    [XmlAttribute]
    public String endLevel = null;

    /// <summary>
    /// MinValue and MaxValue are "not resolved yet" markers. After the first read they become a
    /// level index or a fallback, so the lookup runs once.
    /// </summary>
    private Int32 _startLevelIndex = Int32.MinValue;
    private Int32 _endLevelIndex = Int32.MaxValue;

    [XmlIgnore]
    public Int32 StartLevelIndex
    {
      get
      {
        if(_startLevelIndex == Int32.MinValue)
        {
          // -1 is the result when startLevel is empty or names no level.
          _startLevelIndex = -1;
          if(!String.IsNullOrEmpty(startLevel))
          {
            LevelSL levelSL = ResourceManager.Instance.Levels.GetLevelWithLevelKeyMode(startLevel);
            if(levelSL != null)
            {
              _startLevelIndex = levelSL.index;
            }
          }
        }
        return _startLevelIndex;
      }
    }

    [XmlIgnore]
    public Int32 EndLevelIndex
    {
      get
      {
        if(_endLevelIndex == Int32.MaxValue)
        {
          // MaxValue - 1 stands for no upper bound while differing from the unresolved marker, so
          // a missing end level is not looked up again.
          _endLevelIndex = Int32.MaxValue-1;
          if(!String.IsNullOrEmpty(endLevel))
          {
            LevelSL levelSL = ResourceManager.Instance.Levels.GetLevelWithLevelKeyMode(endLevel);
            if(levelSL != null)
            {
              _endLevelIndex = levelSL.index;
            }
          }
        }
        return _endLevelIndex;
      }
    }

    [XmlAttribute]
    public Int32 count = 0;

    [XmlAttribute]
    public CardRarity cardRarity;

    [XmlAttribute]
    public Int32 chance = 0;
  }

  public class OfferSL
  {
    [XmlAttribute]
    public Cards cardKey;

    [XmlAttribute]
    public Int32 cooldown = 0;

    [XmlAttribute]
    public Int32 cooldownAfterBuy = 0;

    [XmlAttribute]
    public Int32 lifetime = 0;

    [XmlAttribute]
    public Int32 lifetimeAfterBuy = 0;

    [XmlAttribute]
    public Int32 maxBuyCount = 0;

    /// <summary>
    /// Расчитанное время жизни оффера.
    /// Прибавляет к текущему времени UTC 'shopTime'
    /// </summary>
    public DateTime CalculateExpireTime() {

      // Expects "hh:mm:ss", and any parts after the third are ignored; "02:30:00" gives UtcNow
      // plus 2 h 30 min, and TimeSpan normalises "00:90:00" to 1 h 30 min. Int32.Parse throws on a
      // part that is not numeric.
      if(!String.IsNullOrEmpty(shopTime))
      {
        String[] timeSplits = shopTime.Split(':');
        if(timeSplits.Length >= 3)
        {
          Int32 hh = Int32.Parse(timeSplits[0]);
          Int32 mm = Int32.Parse(timeSplits[1]);
          Int32 ss = Int32.Parse(timeSplits[2]);
          TimeSpan shopSpanTime = new TimeSpan(hh,mm,ss);
          return DateTime.UtcNow + shopSpanTime;
        }
      }
      // An empty shopTime, or one with fewer than three parts, yields DateTime.MinValue.
      return DateTime.MinValue;
    }

    [XmlAttribute]
    public Single lifetimeBonus = 1f;

    [XmlAttribute]
    public String shopTime = null;
  
  }

  public class ContextOffersSL
  {
    [XmlArray("offers")]
    [XmlArrayItem("offer")]
    public OfferSL[] offers = null;

    [XmlArray("triggers")]
    [XmlArrayItem("trigger")]
    public ContextOfferTrigger[] triggers = null;

    [XmlElement("facebookTrigger")]
    public OfferTrigger facebookTrigger = null;

    [XmlElement("tegraTrigger")]
    public OfferTrigger tegraTrigger = null;

    /// <summary>
    /// Returns the first offer whose cardKey matches, or null when offers is null or nothing
    /// matches.
    /// </summary>
    public OfferSL GetOfferByKey(Cards key)
    {
      if(offers != null)
      {
        foreach(OfferSL offerSL in offers)
        {
          if(offerSL.cardKey == key)
          {
            return offerSL;
          }
        }
      }
      return null;
    }
  }
}
