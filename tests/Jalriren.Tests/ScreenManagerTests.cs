using System;
using Jalriren.SceneController;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Jalriren.Tests
{
    [Collection("Player")]
    public class ScreenManagerTests
    {
        class CountingScreen : ScreenBase
        {
            public int returned;
            public int closed;

            protected override Action onBeforeClose
            {
                get { return () => closed++; }
            }

            void Awake()
            {
                onBeforeReturn = () => returned++;
            }
        }

        static CountingScreen NewScreen(string name)
        {
            return new GameObject(name).AddComponent<CountingScreen>();
        }

        [Fact]
        public void ScreensStackAndReturnWalksBackThroughTheHistory()
        {
            Player.Reset();
            Player.CreatePlaceholder("App", null);
            var a = NewScreen("A");
            var b = NewScreen("B");
            var c = NewScreen("C");

            ScreenManager.Open(a);
            ScreenManager.Open(b);
            ScreenManager.Open(c);
            Assert.Same(a, ScreenManager.GetPreScreen(2));
            Assert.False(b.gameObject.activeSelf);

            // Return closes the current screen as a return and shows the one before it again.
            ScreenManager.Return();
            Player.Frame();
            Assert.True(c == null);
            Assert.True(b.gameObject.activeSelf);
            Assert.Same(a, ScreenManager.GetPreScreen(1));

            // Opening a screen of the history goes back to it: the screens above it are returned from.
            var d = NewScreen("D");
            ScreenManager.Open(d);
            ScreenManager.Open(a);
            Player.Frame();
            Assert.Equal(1, b.returned);
            Assert.Equal(1, d.returned);
            Assert.Same(a, ScreenManager.GetPreScreen(0));
            Assert.Null(ScreenManager.GetPreScreen(1));

            // Not saved as the previous screen: the current one is closed.
            var e = NewScreen("E");
            ScreenManager.Open(e, isSaveAsPrevScreen: false);
            Assert.Equal(1, a.closed);
            Assert.Null(ScreenManager.GetPreScreen(1));

            // Not back to the previous screen, and holding the back button: Return from it closes every screen.
            var f = NewScreen("F");
            ScreenManager.Open(f, addBackScreenManager: true, isBackToPreScreen: false);
            ScreenManager.Return();
            Assert.Equal(1, f.returned);
            Assert.Equal(1, e.closed);
            Assert.False(ScreenManager.isOpenAnyScreen);
        }
    }
}
