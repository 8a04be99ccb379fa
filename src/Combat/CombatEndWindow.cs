using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Combat
{
    /// <summary>
    /// Окно конца сражения. Можно отнаследоваться и сделать окна поинтересней.
    /// </summary>
    public class CombatEndWindow : MonoBehaviour
    {
        /// <summary>
        /// Fires the subclass handler before OnCompleteButton, so rating and save logic runs first.
        /// </summary>
        public BtnComponent Complete;

        /// <summary>
        /// Когда нажата кнопка закрыть от родительского класса.
        /// </summary>
        public UnityAction OnCompleteButton;
        // Use this for initialization
        private void Awake()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        /// <summary>
        /// Инициализируем окно. 
        /// </summary>
        public virtual void Init()
        {
            // Init adds a new handler each time it runs, so it should run once per shown window.
            Complete.OnClickAction = () =>
                {
                    ClickButton();

                    if (OnCompleteButton != null)
                        OnCompleteButton.Invoke();
                };
        }

        /// <summary>
        /// Когда нажата кнопка закрыть.
        /// </summary>
        public virtual void ClickButton()
        {
        }

        /// <summary>
        /// Отображаем окно?
        /// </summary>
        /// <param name="show"> То что отобразить на игровом экране</param>
        public void ShowWindow(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
