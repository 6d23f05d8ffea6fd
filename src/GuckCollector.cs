/*
 * A placeable piece that slowly fills with Guck while it stands in an allowed biome and is
 * connected to a Guck sack, and drops the stored Guck when used. Fill level, leftover seconds and
 * the last update time live in the network object's ZDO, and only the owner advances them.
 * UpdateTicks runs every five seconds to look for the sack, add elapsed time and refresh the
 * effects. Interact sends RPC_Extract to the owner, which spawns the items, resets the level and
 * tells every client to refresh its effects.
 */
using System;
using UnityEngine;

namespace GuckCollector
{
	public class GuckCollector : MonoBehaviour, Hoverable, Interactable
	{
		public string m_name;
		public Transform m_spawnPoint;
		/// <summary>
		/// Seconds of connected time per Guck unit; CollectorSetup and the Awake patch replace this
		/// default with the config value.
		/// </summary>
		public float m_secPerUnit = 10f;
		public int m_maxGuck = 4;
		public ItemDrop m_guckItem;
		public EffectList m_spawnEffect = new EffectList();
		public GameObject m_enabledObject;
		public GameObject m_notEmpty;
		public Heightmap.Biome m_biome;

		[Header("Texts")]
		public string m_extractText = "$bgc_guckcollector_extract";
		public string m_collectingText = "$bgc_guckcollector_collecting";
		public string m_notConnectedText = "$bgc_guckcollector_notconnected";
		public string m_fullText = "$bgc_guckcollector_isfull";
		public string m_areaText = "$bgc_guckcollector_area";

		public ZNetView m_nview;
		private Collider m_collider;
		private Piece m_piece;
		/// <summary>
		/// Kept per client, not in the ZDO; it is set to true once a sack is found and is never set
		/// back to false.
		/// </summary>
		private bool m_connected;
		internal EventHandler m_onSecPerUnit;
		internal EventHandler m_onMaxGuck;

		public void Awake()
		{
			this.m_nview = base.GetComponent<ZNetView>();
			this.m_collider = base.GetComponentInChildren<Collider>();
			this.m_piece = base.GetComponent<Piece>();
			// With no ZDO, the timestamp, RPC registration and repeating tick are all skipped.
			if (this.m_nview.GetZDO() == null)
			{
				return;
			}
			// The owner stamps the time only once, at first wake; otherwise the first tick would
			// measure from tick zero and fill the collector at once.
			if (this.m_nview.IsOwner() && this.m_nview.GetZDO().GetLong(ZDOVars.s_lastTime, 0L) == 0L)
			{
				this.m_nview.GetZDO().Set(ZDOVars.s_lastTime, ZNet.instance.GetTime().Ticks);
			}
			this.m_nview.Register("RPC_Extract", new Action<long>(RPC_Extract));
			this.m_nview.Register("RPC_UpdateEffects", new Action<long>(RPC_UpdateEffects));
			// A random start delay of 0–2 s spreads out the ticks of many collectors.
			base.InvokeRepeating("UpdateTicks", UnityEngine.Random.Range(0f, 2f), 5f);
		}

		/// <summary>
		/// Removes this instance's setting handlers, so an unloaded collector is let go.
		/// </summary>
		private void OnDestroy()
		{
			Plugin._secPerUnit.SettingChanged -= this.m_onSecPerUnit;
			Plugin._maxGuck.SettingChanged -= this.m_onMaxGuck;
		}

		public string GetHoverText()
		{
			if (!PrivateArea.CheckAccess(base.transform.position, 0f, false, false))
			{
				return Localization.instance.Localize(this.m_name + "\n$bgc_noaccess");
			}
			int level = this.GetLevel();
			string status = this.GetStatusText();
			string str;

			if (m_connected)
			{
				// The countdown is shown only while connected; TimeLeft itself returns an empty
				// string for non-owners and full collectors.
				str = this.m_name + "\n( " + status + ", " + level.ToString() + " / " + this.m_maxGuck.ToString() + " ) <color=orange>" + this.TimeLeft() + "</color>";
			}
			else
			{
				str = this.m_name + "\n( " + status + ", " + level.ToString() + " / " + this.m_maxGuck.ToString() + " ) ";
			}
			if (level > 0)
			{
				str = str + "\n[<color=yellow><b>$KEY_Use</b></color>] " + this.m_extractText;
			}
			return Localization.instance.Localize(str);
		}

		public string GetHoverName()
		{
			return this.m_name;
		}

		public bool Interact(Humanoid character, bool repeat, bool alt)
		{
			if (repeat)
			{
				return false;
			}
			if (!PrivateArea.CheckAccess(base.transform.position, 0f, true, false))
			{
				return true;
			}
			if (this.GetLevel() <= 0)
			{
				return false;
			}
			this.Extract();
			return true;
		}

		private string GetStatusText()
		{
			// The checks run in order, so a full collector reads as full even outside its biome or
			// without a sack.
			if (this.GetLevel() >= this.m_maxGuck)
			{
				return this.m_fullText;
			}
			else if (!this.CheckBiome())
			{
				return this.m_areaText;
			}
			else if (!this.m_connected)
			{
				return this.m_notConnectedText;
			}
			else
			{
				return this.m_collectingText;
			}
		}

		public bool UseItem(Humanoid user, ItemDrop.ItemData item)
		{
			return false;
		}

		public void Extract()
		{
			this.m_nview.InvokeRPC("RPC_Extract");
		}

		public void RPC_Extract(long caller)
		{
			int level = this.GetLevel();
			if (level <= 0)
			{
				return;
			}
			this.m_spawnEffect.Create(this.m_spawnPoint.position, Quaternion.identity, null, 1f, -1);
			for (int i = 0; i < level; i++)
			{
				// Each unit drops as a separate item up to 0.5 m sideways, and each one sits 0.25
				// m higher than the one before; at level 3 they are 0, 0.25 and 0.5 m up.
				Vector2 offset = UnityEngine.Random.insideUnitCircle * 0.5f;
				Vector3 position = this.m_spawnPoint.position + new Vector3(offset.x, 0.25f * i, offset.y);
				UnityEngine.Object.Instantiate<ItemDrop>(this.m_guckItem, position, Quaternion.identity);
			}
			this.ResetLevel();
			// Every client refreshes its effect objects, because the level was just cleared in the
			// ZDO.
			this.m_nview.InvokeRPC(ZNetView.Everybody, "RPC_UpdateEffects");
		}

		private float GetTimeSinceLastUpdate()
		{
			// With no stored stamp, the fallback is now, which gives zero elapsed time. The stamp
			// moves to now on every call, so each call returns the time since the previous one.
			long lastTicks = this.m_nview.GetZDO().GetLong(ZDOVars.s_lastTime, ZNet.instance.GetTime().Ticks);
			DateTime lastTime = new DateTime(lastTicks);
			DateTime time = ZNet.instance.GetTime();
			TimeSpan timeSpan = time - lastTime;
			this.m_nview.GetZDO().Set(ZDOVars.s_lastTime, time.Ticks);
			double totalSeconds = timeSpan.TotalSeconds;
			// A clock that went backwards gives 0 instead of a negative duration.
			if (totalSeconds < 0.0)
			{
				totalSeconds = 0.0;
			}
			return (float)totalSeconds;
		}

		public void ResetLevel()
		{
			this.m_nview.GetZDO().Set(ZDOVars.s_level, 0, false);
		}

		public void IncreaseLevel(int i)
		{
			int level = this.GetLevel();
			level += i;
			// Level stays between 0 and m_maxGuck; with max 10 at level 8, adding 4 stores 10.
			level = Mathf.Clamp(level, 0, this.m_maxGuck);
			this.m_nview.GetZDO().Set(ZDOVars.s_level, level, false);
		}

		private int GetLevel()
		{
			int result = 0;
			if (this.m_nview.GetZDO() != null)
			{
				result = this.m_nview.GetZDO().GetInt(ZDOVars.s_level, 0);
			}
			return result;
		}

		public void UpdateTicks()
		{
			if (this.CheckBiome() && !this.m_connected)
			{
				// Any collider within 0.3 m whose parent Destructible's name contains "gucksack",
				// in any case, connects the collector.
				foreach (Collider collider in Physics.OverlapSphere(base.transform.position, 0.3f))
				{
					Destructible destructible = collider.GetComponentInParent<Destructible>();
					if (destructible && destructible.gameObject.name.ToLower().Contains("gucksack"))
					{
						this.m_connected = true;
					}
				}
			}
			if (this.m_nview.IsOwner())
			{
				// Called every owner tick, even when full or not connected, so that idle time is
				// dropped and not stored up.
				float timeSinceLastUpdate = this.GetTimeSinceLastUpdate();
				if (this.GetLevel() < this.m_maxGuck && m_connected)
				{
					float product = this.m_nview.GetZDO().GetFloat(ZDOVars.s_product, 0f);
					product += timeSinceLastUpdate;
					// With m_secPerUnit 60 and 50 s stored, a 5 s tick gives 55 and adds nothing;
					// the next tick gives 65, so (int)(65/60) = 1 unit is added and the store is
					// set to 0.
					if (product > this.m_secPerUnit)
					{
						int units = (int)(product / this.m_secPerUnit);
						this.IncreaseLevel(units);
						product = 0f;
					}
					this.m_nview.GetZDO().Set(ZDOVars.s_product, product);
				}
			}
			this.UpdateEffects();
		}

		public void RPC_UpdateEffects(long caller)
		{
			this.UpdateEffects();
		}

		public void UpdateEffects()
		{
			int level = this.GetLevel();
			// The collecting effect shows only while there is room and a sack; the not-empty
			// effect shows at any level above 0.
			bool collecting = level < this.m_maxGuck && m_connected;
			this.m_enabledObject.SetActive(collecting);
			this.m_notEmpty.SetActive(level > 0);
		}

		private bool CheckBiome()
		{
			Heightmap.Biome biome = Heightmap.FindBiome(transform.position);
			return (biome & m_biome) != 0;
		}

		private string TimeLeft()
		{
			string time = "";
			int level = this.GetLevel();
			if (level == m_maxGuck)
            {
				return time;
            }
			// Only the owner shows a countdown.
			if (!m_nview.IsValid() || !m_nview.IsOwner())
			{
				return time;
			}
			float product = this.m_nview.GetZDO().GetFloat(ZDOVars.s_product, 0f);
			float timeLeft = this.m_secPerUnit - product;
			// Whole seconds are split into minutes and seconds: 95.4 s left becomes 95, shown as (
			// 01:35 ).
			int minutes = Mathf.FloorToInt((int)timeLeft / 60);
			int seconds = Mathf.FloorToInt((int)timeLeft % 60);
			time = string.Format("( {0:00}:{1:00} )", minutes, seconds);
			return time;
		}
	}
}
