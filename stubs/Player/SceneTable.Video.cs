// The host's part: the "video" scene, the intro comics the tutorial shows over the farm (TutorShowComics loads it
// additively). Its canvas holds ComicsContext (the scene's ScreenManager: its fade screen goes under it), the comic
// "comics_0" with its Animator and pages, the Next and Close buttons and the comic's sounds. The comic's animation
// (an editor asset) is played by ComicsPages: it shows a page, plays the page's sound and shows Next once the page is
// drawn, as the clip's events and curves would; Next sets the Animator's "tap" and the next page follows. Close ends
// the comics at any page.
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneTable
    {
        /// <summary>The comic's pages; each has a sound of the same index.</summary>
        internal const int ComicsPageCount = 3;

        static partial void RegisterVideo()
        {
            EngineHost.Scenes["video"] = () =>
            {
                GameObject canvas = new GameObject("Comics", typeof(Canvas));
                canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1280f, 720f);

                GameObject comic = Child(canvas, "comics_0");
                comic.AddComponent<Animator>();
                for (int i = 0; i < ComicsPageCount; i++)
                {
                    GameObject page = Child(comic, "page_" + i);
                    page.AddComponent<Image>().sprite = Resources.Load<Sprite>("comics/page_" + i);
                    page.SetActive(false);
                }
                comic.AddComponent<ComicsPages>();

                AudioSource[] sounds = new AudioSource[ComicsPageCount];
                GameObject soundRoot = Child(canvas, "sounds");
                for (int i = 0; i < sounds.Length; i++)
                {
                    sounds[i] = Child(soundRoot, "sound_" + i).AddComponent<AudioSource>();
                    sounds[i].clip = Resources.Load<AudioClip>("sounds/comics_" + i);
                }

                ComicsContext context = canvas.AddComponent<ComicsContext>();
                FarmWire(context, "_sounds", sounds);
                FarmWire(context, "_buttonNext", ComicsButton(canvas, "btn_next", "Next"));
                FarmWire(context, "_buttonClose", ComicsButton(canvas, "btn_close", "Close"));
            };
        }

        private static Button ComicsButton(GameObject parent, string name, string label)
        {
            GameObject go = Child(parent, name);
            go.AddComponent<Image>();
            Child(go, "label").AddComponent<Text>().text = label;
            return go.AddComponent<Button>();
        }
    }

    /// <summary>
    /// Plays the comic's animation: page by page, each page's sound (ComicsContext.PlaySound) and then the Next button
    /// (ComicsContext.ShowButton) once the page has been drawn; the Animator's "tap" (set by Next) hides the button and
    /// turns to the next page. The last page shows no Next: Close ends the comics.
    /// </summary>
    internal class ComicsPages : MonoBehaviour
    {
        /// <summary>How long a page takes to draw, in seconds.</summary>
        private const float PageTime = 1f;

        private Animator _animator;
        private int _page = -1;
        private float _shownAt;
        private bool _buttonShown;

        private void Update()
        {
            // The clip starts once the comics' context is up (its sounds are reached through it).
            if (ComicsContext.Instance == null)
            {
                return;
            }
            if (_page < 0)
            {
                _animator = GetComponent<Animator>();
                ShowPage(0);
                return;
            }
            if (_animator.GetBool("tap"))
            {
                _animator.SetBool("tap", false);
                if (_page + 1 < SceneTable.ComicsPageCount)
                {
                    ComicsContext.Instance.ShowButton(false);
                    ShowPage(_page + 1);
                }
                return;
            }
            if (!_buttonShown && Time.time - _shownAt >= PageTime)
            {
                _buttonShown = true;
                if (_page + 1 < SceneTable.ComicsPageCount)
                {
                    ComicsContext.Instance.ShowButton(1);
                }
            }
        }

        private void ShowPage(int page)
        {
            if (_page >= 0)
            {
                transform.GetChild(_page).gameObject.SetActive(false);
            }
            _page = page;
            transform.GetChild(page).gameObject.SetActive(true);
            _shownAt = Time.time;
            _buttonShown = false;
            ComicsContext.PlaySound(page);
        }
    }
}
