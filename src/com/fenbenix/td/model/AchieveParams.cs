/*
 * Wraps one Achieve for display. The constructor pairs it with its definition, fetched by key from
 * the resource manager. The other members read that definition to build localized title and
 * description text, a color-tagged reward line, a progress fraction, a background sprite key and a
 * sort position. Prerequisites and the sort index are computed on first read and cached, with null
 * or -1 marking "not yet computed".
 */
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using System;
using com.fenbenix.td.achieve;
using System.Text;

namespace com.fenbenix.td.model
{
  public class AchieveParams
  {
    /// <summary>
    /// Null until first read; after that, an empty string means no level-equals prerequisite was
    /// found.
    /// </summary>
    private string _levelEqualsPrerequisite;
    private GameModes? _modeEqualsPrerequisite;
    private int _sortIndex = -1;

    /// <summary>
    /// Every member below dereferences AchieveSL, so each relies on the lookup by key having found
    /// a definition.
    /// </summary>
    public AchieveParams(Achieve target)
    {
      this.Target = target;
      this.AchieveSL = ResourceManager.Instance.Achieves.GetAchieveOrNull(target.Key);
    }

    private Achieve Target { get; set; }

    public AchieveSL AchieveSL { get; private set; }

    public string Title
    {
      get
      {
        // The key is the fixed prefix plus locId, so locId "7" gives #ACHIEVE_TITLE_7.
        var result = LocalizationExt.ForceInstance.Get("#ACHIEVE_TITLE_" + this.AchieveSL.locId);
        return result;
      }
    }

    public string Description
    {
      get
      {
        var result = LocalizationExt.ForceInstance.Get("#ACHIEVE_DESCRIPTION_" + this.AchieveSL.locId);
        return result;
      }
    }

    public string RewardString
    {
      get
      {
        var sb = new StringBuilder();
        sb.Append("\n[8c1e11]");
        sb.Append(LocalizationExt.ForceInstance.Get("#REWARD"));
        sb.Append(":\n[3c351c]");
        // Becomes true once any amount is written, so each later nonzero amount gets a comma
        // first. Zero amounts are skipped, and with all three zero only the header remains. For
        // example, XP 0, gold 50 and silver 20 give the gold part, then ", ", then the silver
        // part.
        var first = false;
        if (this.AchieveSL.rewardXP != 0)
        {
          first = true;
          sb.Append("[ffffff]");
          sb.Append('\u0040');
          sb.Append(" [094864]");
          sb.Append(this.AchieveSL.rewardXP.ToString());
          sb.Append("[3c351c]");
        }

        if (this.AchieveSL.rewardGold != 0)
        {
          if (first)
          {
            sb.Append(", ");
          }
          else
          {
            first = true;
          }

          sb.Append("[ffffff]");
          sb.Append('\u00A9');
          sb.Append(" [094864]");
          sb.Append(this.AchieveSL.rewardGold.ToString());
          sb.Append("[3c351c]");
        }

        if (this.AchieveSL.rewardSilver != 0)
        {
          if (first)
          {
            sb.Append(", ");
          }
          else
          {
            first = true;
          }

          sb.Append("[ffffff]");
          sb.Append('\u00AE');
          sb.Append(" [094864]");
          sb.Append(this.AchieveSL.rewardSilver.ToString());
          sb.Append("[3c351c]");
        }

        return sb.ToString();
      }
    }

    public string ProgressString
    {
      get { return this.GetProgressString(this.Target.Progress); }
    }

    public string GetProgressString(int progress)
    {
      // For example, progress 3 with targetCount 10 gives "3/10"; no clamping happens here.
      return (progress + "/" + this.AchieveSL.targetCount);
    }

    public string BackgroundSpriteKey
    {
      get
      {
        // Only bg values 1 to 5 map to a sprite key; any other value gives an empty string.
        switch (this.AchieveSL.bg)
        {
          case 1:
            return "achiev_back_01";
          case 2:
            return "achiev_back_02";
          case 3:
            return "achiev_back_03";
          case 4:
            return "achiev_back_04";
          case 5:
            return "achiev_back_05";
          default:
            return String.Empty;
        }
      }
    }

    public string LevelEqualsPrerequisite
    {
      get
      {
        if (this._levelEqualsPrerequisite == null)
        {
          this._levelEqualsPrerequisite = String.Empty;
          foreach (var item in this.AchieveSL.prereqs)
          {
            // The first prerequisite matching both the Level category and the Equals type wins.
            if ((item.category == AchievePrereqCategories.Level) && (item.type == AchievePrereqTypes.Equals))
            {
              this._levelEqualsPrerequisite = item.val;
              break;
            }
          }
        }

        return this._levelEqualsPrerequisite;
      }
    }

    public GameModes ModeEqualsPrerequisite
    {
      get
      {
        if (this._modeEqualsPrerequisite == null)
        {
          this._modeEqualsPrerequisite = GameModes.None;
          foreach (var item in this.AchieveSL.prereqs)
          {
            if ((item.category == AchievePrereqCategories.SessionMode) && (item.type == AchievePrereqTypes.Equals))
            {
              // Enum.Parse throws if the stored text names no GameModes member.
              this._modeEqualsPrerequisite = (GameModes) Enum.Parse(typeof (GameModes), item.val);
              break;
            }
          }
        }

        return this._modeEqualsPrerequisite ?? GameModes.None;
      }
    }

    public int SortIndex
    {
      get
      {
        // With a level prerequisite, the index comes from that level: the first level with the key
        // when there is no mode prerequisite, otherwise the level for both key and mode. Without
        // one, locId must parse as an integer, or int.Parse throws.
        if (this._sortIndex == -1)
        {
          this._sortIndex = 0;

          if (!string.IsNullOrEmpty(this.LevelEqualsPrerequisite))
          {
            if (this.ModeEqualsPrerequisite == GameModes.None)
            {
              this._sortIndex = ResourceManager.Instance.Levels.GetFirstLevelWithKey(this.LevelEqualsPrerequisite).index;
            }
            else
            {
              this._sortIndex = ResourceManager.Instance.Levels.GetLevelWithKey(this.LevelEqualsPrerequisite, this.ModeEqualsPrerequisite).index;
            }
          }
          else
          {
            this._sortIndex = int.Parse(this.AchieveSL.locId);
          }
        }

        return this._sortIndex;
      }
    }

    public int CorrectProgress(int progress)
    {
      var result = 0;
      // For example, with targetCount 10, an input of 7 gives 7, while 12 gives 10 if completed
      // and 0 if not.
      if (progress < 0 || progress > this.AchieveSL.targetCount)
      {
        if (this.Target.Completed)
        {
          result = this.AchieveSL.targetCount;
        }
        else
        {
          result = 0;
        }
      }
      else
      {
        result = progress;
      }

      return result;
    }
  }
}
