/*
 * Per-card usage record holding build, sale and two upgrade counts plus damage, mapped to JSON and
 * XML attributes with short names. The four counters are stored in SecureInt32 wrappers and
 * exposed as plain ints. Each getter reads the wrapper's Value, and each setter builds a new
 * wrapper. Clone copies every serialized property into a new instance.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using JsonFx.Json;

namespace com.fenbenix.td.statistics
{
	public class TowerCardUsage : ICloneable
	{
		public TowerCardUsage()
		{
		}

		[JsonName("cardId")]
        [XmlAttribute("cardId")]
		public string CardId { get; set; }

		[XmlAttribute("cardKey")]
		[JsonName("cardKey")]
		public Cards CardKey { get; set; }

		private SecureInt32 _builds = SecureInt32.Zero;

		[JsonName("builds")]
		[XmlAttribute("builds")]
		public int Builds
		{
			get { return _builds.Value; }
			// Setting replaces the whole wrapper instead of changing the existing one.
			set { _builds = new SecureInt32(value); }
		}

		private SecureInt32 _sales = SecureInt32.Zero;

		[XmlAttribute("sales")]
		[JsonName("sales")]
		public int Sales
		{
			get { return _sales.Value; }
			set { _sales = new SecureInt32(value); }
		}

		private SecureInt32 _up1Count = SecureInt32.Zero;

		[JsonName("up1")]
		[XmlAttribute("up1")]
		public int Up1Count
		{
			get { return _up1Count.Value; }
			set { _up1Count = new SecureInt32(value); }
		}

		private SecureInt32 _up2Count = SecureInt32.Zero;

		[XmlAttribute("up2")]
		[JsonName("up2")]
		public int Up2Count
		{
			get { return _up2Count.Value; }
			set { _up2Count = new SecureInt32(value); }
		}

		[XmlAttribute("damage")]
		[JsonName("damage")]
		public float Damage { get; set; }

		[XmlIgnore]
		[JsonIgnore]
		public Card Card { get; private set; }

		/// <summary>
		/// Card is not serialized and not copied, so the clone's Card keeps its default.
		/// </summary>
		public object Clone()
		{
			TowerCardUsage res = new TowerCardUsage();

			res.CardId = CardId;
			res.CardKey = CardKey;
			res.Builds = Builds;
			res.Sales = Sales;
			res.Up1Count = Up1Count;
			res.Up2Count = Up2Count;
			res.Damage = Damage;

			return res;
		}
	}
}
