using UnityEngine;

/// <summary>
/// Для правильного распределения источников по сэйв фролдинг источникам мы навешиваем этот монитор для источников,
/// которые можно выключать при невидимости.
/// В старте мы обнуляем громкость источника, и в этом скрипте восстанавливаем её в случае видимости.
/// </summary>
public class SoundSourceMonitor : MonoBehaviour {
	float localSoundVolume = 0;
	/// <summary>
	/// стартуем с добавления компонента MeshRenderer
	/// </summary>
	void Start(){
		// OnBecameVisible and OnBecameInvisible only fire for objects with a renderer, so one is
		// added here.
		gameObject.AddComponent<MeshRenderer>();
		if (gameObject.GetComponent<AudioSource>() != null){
			// The volume set in the inspector is saved before muting so it can be restored later.
			localSoundVolume = gameObject.GetComponent<AudioSource>().volume;
			gameObject.GetComponent<AudioSource>().volume = 0;
		}
	}


	/// <summary>
	/// когда я в поле зрения, меня слышат
	/// </summary>
	void OnBecameVisible(){
		if (gameObject.GetComponent<AudioSource>() != null){
			gameObject.GetComponent<AudioSource>().volume = localSoundVolume;
		}
	}

	/// <summary>
	/// как только пропадаю из поля зрения, замолкаю
	/// </summary>
	void OnBecameInvisible(){
		if (gameObject.GetComponent<AudioSource>() != null){
			gameObject.GetComponent<AudioSource>().volume = 0;
		}
	}
}
