using System;
using Jalriren.SceneController;

namespace Scenes.WorldMap
{
    /// <summary>
    /// Tells the player a chest was won in the tower; the map shows the chest when it closes.
    /// </summary>
    public class ChestDropWindow : WindowBase
    {
        private Action _callback;

        public override Action onClickModal
        {
            get { return OnClickCloseButton; }
        }

        public void Initialize(Action callback)
        {
            _callback = callback;
        }

        public void OnClickCloseButton()
        {
            AnimationClose();
        }

        protected override void Dispose()
        {
            if (_callback != null)
            {
                _callback();
            }
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
