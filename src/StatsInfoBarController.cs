using UnityEngine;
using com.fenbenix.td.logic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

/// <summary>
/// Контроллер окна со сравнением характеристик карт при рарном и/или эвольном апгрейде
/// </summary>
public class StatsInfoBarController : MonoBehaviour
{
    /// <summary>
    /// Поле для сравнения характеристик карт
    /// </summary>
    public UILabel statsLabel;

    /// <summary>
    /// Модуль анимированного показа текста
    /// </summary>
    public TweenAlpha labelAlphaTweener;

    /// <summary>
    /// Модуль анимированного показа фона
    /// </summary>
    public TweenAlpha bgAlphaTweener;

    /// <summary>
    /// Показывает список изменений характеристик карт
    /// </summary>
    /// <param name="originalCard">Оригинальная карта</param>
    /// <param name="resultCard">Карта после апгрейда</param>
    public void ShowDifferenceStats(Card originalCard, Card resultCard)
    {
        string str = ForgeHelper.GetDifferenceStatsString(originalCard, resultCard);
        // When there is no difference the bar is destroyed, but the assignment below still runs on
        // the same frame. Destroy is deferred, so the object still exists then.
        if (str.Length == 0)
        {
            Destroy();
        }
        statsLabel.text = str;
    }

    /// <summary>
    /// Обработка события оконча анимированного показа
    /// </summary>
    /// <param name="sender">Контроллер текста</param>
    private void TweensFinished(object sender)
    {
        Destroy();
    }

    /// <summary>
    /// Обработка события нажания на фон
    /// </summary>
    /// <param name="sender">Контроллер фона</param>
    private void BgClickHandler(object sender)
    {
        Hide();
    }

    #region Public Methods

    public void Hide()
    {
        Destroy();
    }

    public void Destroy()
    {
        // Destroy is deferred until the end of the frame. Calling it more than once in the same
        // frame has no further effect.
        GameObject.Destroy(gameObject);
    }

    #endregion
}
