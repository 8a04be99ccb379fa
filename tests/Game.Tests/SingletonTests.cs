/*
 * Shows that a persistent Singleton keeps the first instance made, destroys a later duplicate, and
 * keeps the first across a scene load. Parallel test runs are turned off for the whole assembly,
 * since EngineHost and the static instance are shared.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class SingletonTests
    {
        public class Keeper : Singleton<Keeper>
        {
        }

        [Fact]
        public void PersistentSingletonKeepsTheFirstInstanceAcrossASceneLoad()
        {
            // Both the engine and the static instance are cleared, so no earlier test leaves a
            // keeper behind.
            EngineHost.Reset();
            Keeper.instance = null;
            Keeper first = null;
            Keeper second = null;
            EngineHost.Scenes["one"] = () =>
            {
                first = new GameObject("first").AddComponent<Keeper>();
                first.isPersistant = true;
                second = new GameObject("second").AddComponent<Keeper>();
                second.isPersistant = true;
            };
            EngineHost.Scenes["two"] = () => new GameObject("other");

            EngineHost.Start("one");
            EngineHost.Frames(1);
            Assert.Same(first, Keeper.instance);
            // A destroyed Unity object compares as false, so this checks that the duplicate was
            // removed.
            Assert.False(second);

            SceneManager.LoadScene("two");
            EngineHost.Frames(1);
            Assert.Equal("two", SceneManager.GetActiveScene().name);
            Assert.True(first);
            Assert.Same(first, Keeper.instance);
            Assert.Null(GameObject.Find("second"));
        }
    }
}
