using System.Collections.Generic;
using theGame;
using UnityEngine;

namespace Farm
{
    /// <summary>
    /// Keeps one ChunkVisual for each blocked chunk that ChunkManager reports. It rebuilds all of
    /// them when the user level changes and refreshes their plus markers once a second.
    /// </summary>
    public class ChunkVisualManager : MonoBehaviour
    {
        [SerializeField] private GameObject _root;
        [SerializeField] private ChunkVisual _chunkVisual;
        [SerializeField] private bool _hideObjectHideChunk;

        private List<ChunkVisual> _chunkVisualInformation = new List<ChunkVisual>();
        private ChunkManager _chunkManager;
        private int _userLevel;

        private float _timeToUpdate;

        void Start()
		{
			// Without a ChunkManager nothing is registered, so the visual list stays empty.
			if (TheGame.GetComponent<ChunkManager>() != null)
			{
				_chunkManager = TheGame.GetComponent<ChunkManager>();
                TheGame.GetComponent<ChunkManager>().AddAction(UpdateInformation);
				TheGame.GetComponent<ChunkManager>().RegistrationVisualManager(this);
            }
		}

		private void OnDestroy()
		{
			if (_chunkManager != null)
			{
				_chunkManager.Clear();
			}
		}

		private void Update()
        {
            // Проверяем, необходимо ли обновление из-за изменения уровня пользователя
            if (_userLevel != DataStorage.User.Level)
            {
                foreach (var t in _chunkVisualInformation)
                {
                    t.Rebuild();
                }

                _userLevel = DataStorage.User.Level;
            }

            // Раз в секунду обновляем отображение плюсов
            _timeToUpdate += Time.deltaTime;
            // The timer is reset to zero, not reduced by one second, so any time past the second
            // is dropped.
            if (_timeToUpdate < 1f)
            {
                return;
            }

            _timeToUpdate = 0f;
            foreach (var chunkVisual in _chunkVisualInformation)
            {
                chunkVisual.ShowHidePlus();
            }
        }

        private void UpdateInformation()
		{
            // Если мы не можем получить доступ к _chunkManager, ничего не делаем
            if (_chunkManager == null)
			{
                return;
			}

            // Получаем список чанков
            List<Chunk> chunks = _chunkManager.GetChunks();
            foreach (Chunk chunk in chunks)
			{
                // Ищем визуализацию чанка по его id
                ChunkVisual chunkVisual = _chunkVisualInformation.Find(
                    delegate (ChunkVisual currentChunkVisual)
                    {
                        // Visuals are matched to chunks by ID here. GetVisualChunk compares by
                        // reference instead.
                        return currentChunkVisual.ChunkInformation.ID == chunk.ID;
                    });
				

				// Если чанк не заблокирован и информация о видимости существует, очищаем видимость
				if (!chunk.IsBlockedChunk && chunkVisual != null)
				{
					// After DestroyImmediate, Unity's overloaded equality makes chunkVisual
					// compare equal to null, so the checks below skip it in this pass.
					_chunkVisualInformation.Remove(chunkVisual);
					DestroyImmediate(chunkVisual.gameObject);
				}

				// Если информация о видимости существует и чанк больше не скрыт, обновляем видимость
				if (chunkVisual != null && chunkVisual.IsHideBoarder && !chunk.IsHideChunk)
				{
					// This only reveals a hidden border. A shown border is never hidden again
					// here.
					chunkVisual.IsHideBoarder = chunk.IsHideChunk;
					chunkVisual.Rebuild();
				}

				// Если видимости нет и чанк заблокирован, создаем новую видимость
				if (chunkVisual == null && chunk.IsBlockedChunk)
				{
					// The new visual is not held in chunkVisual, so SetVisualColor below is not
					// called for it in this pass.
					CreateChunk(chunk, chunk.IsHideChunk);
				}

				// Если видимые данные созданы - обновляем цвет визуализации
				if (chunkVisual != null)
				{
					chunkVisual.SetVisualColor(chunk.CheckRequimentItem(), chunk.CheckEnoughMoney());
				}
			}
		}

        private void CreateChunk(Chunk chunk, bool isHideBorder = false)
        {
            ChunkVisual chunkVisual = Instantiate(_chunkVisual, _root.transform);
            chunkVisual.Create(chunk, isHideBorder);
            _chunkVisualInformation.Add(chunkVisual);
        }

        private void Clean()
		{
            foreach (var t in _chunkVisualInformation)
            {
                DestroyImmediate(t.gameObject);
            }
            _chunkVisualInformation.Clear();
        }

		/// <summary>
		/// Returns null when no visual holds this exact chunk instance.
		/// </summary>
		public ChunkVisual GetVisualChunk(Chunk ch)
		{
			foreach (var vc in _chunkVisualInformation)
				if (vc.ChunkInformation == ch)
					return vc;
			return null;
		}
	}
}
