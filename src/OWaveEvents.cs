using System;

#region Статус волны
/// <summary>
///     Аргументы события изменения состояния игрового поперечного процесса.
/// </summary>
public class WaveChangedEventArgs : EventArgs {
	/// <summary>
	///     Создаем и инициализируем по текущему состоянию.
	/// </summary>
	/// <param name="currentWave">Текущее состояние стейта.</param>
	public WaveChangedEventArgs( com.fenbenix.td.entities.enemies.WaveState currentWave, com.fenbenix.td.entities.enemies.WaveState[] waveStates ) {
		CurrentWave = currentWave;
		WaveStates = waveStates;
	}

	/// <summary>
	/// Creep-caused change: WaveStates stays null for these arguments, and Creep stays null for the
	/// other constructor, so handlers must check which one was used.
	/// </summary>
	public WaveChangedEventArgs( com.fenbenix.td.entities.enemies.WaveState currentWave, BaseEnemyEntity enemy ) {
		CurrentWave = currentWave;
		Creep = enemy;
	}

	/// <summary>
	///     Возвращает текущий статус волны.
	/// </summary>
	public com.fenbenix.td.entities.enemies.WaveState CurrentWave { get; private set; }

	/// <summary>
	///     Возвращает матрицу волн.
	/// </summary>
	public com.fenbenix.td.entities.enemies.WaveState[] WaveStates { get; private set; }

	/// <summary>
	///     Возвращает ссылку на крипа, если изменения вызваны действиями этого самого крипа.
	/// </summary>
	public BaseEnemyEntity Creep { get; private set; }
}
#endregion
#region Статус Стейджа
/// <summary>
///     Аргументы события изменения состояния поперечного процесса.
/// </summary>
public class StageChangedEventArgs : EventArgs {
	/// <summary>
	///     Создаем и инициализируем по текущему состоянию.
	/// </summary>
	/// <param name="currentStage">Текущее состояние стейта.</param>
	public StageChangedEventArgs( com.fenbenix.td.entities.enemies.StageSL currentStage, int index, com.fenbenix.td.entities.enemies.WaveState[] stageWaves ) {
		CurrentStage = currentStage;
		// Stage index as passed by the raiser; no range check is done here.
		_index = index;
		WaveStates = stageWaves;
	}

	/// <summary>
	///     Возвращает текущее состояние стейта.
	/// </summary>
	public com.fenbenix.td.entities.enemies.StageSL CurrentStage { get; private set; }

	/// <summary>
	///     Возвращает индекс стейта.
	/// </summary>
	public int _index { get; private set; }

	/// <summary>
	///     Возвращает матрицу волн, описывающую содержимое текущего стейта.
	/// </summary>
	public com.fenbenix.td.entities.enemies.WaveState[] WaveStates { get; private set; }
}
#endregion
