/*
 * A debug login panel. Awake caches App, a reflected handle to App's _fayeProxyCreated field and
 * three UI elements looked up by object name. Update reads that field every frame until it becomes
 * true, then makes the button group interactable. The two click handlers parse the typed ID and
 * start the battle debug login, using either the typed address or ServerConfig's default server.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using System.Reflection;

namespace Jalriren.LocalDebug
{
    public class AutoLogin : MonoBehaviour
    {

        private App _app;
        private FieldInfo _field;
        private CanvasGroup _canvasGroup;
        private InputField _inputField;
        private InputField _ipaddrInputField;
        private bool _initialized = false;

        private void Awake()
        {
            _app = App.Instance;
            // Public and NonPublic instance flags let the reflection find the field whatever its
            // access level; GetField returns null if no field has this name.
            _field = App.Instance.GetType().
                GetField("_fayeProxyCreated",BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            // GameObject.Find matches by name, so objects named ButtonGroup, InputField and
            // IpAddrInputField must be active in the scene when Awake runs.
            _canvasGroup = GameObject.Find("ButtonGroup").GetComponentInChildren<CanvasGroup>();
            _inputField = GameObject.Find("InputField").GetComponent<InputField>();
            _ipaddrInputField = GameObject.Find("IpAddrInputField").GetComponent<InputField>();
        }
        // Start is called before the first frame update
        void Start()
        {
            return;
        }

        // Update is called once per frame
        void Update()
        {
            if (_initialized) { 
                return;
            }
            // The unboxing cast requires the reflected field to be a bool.
            _initialized = (bool)_field.GetValue(_app);
            if (_initialized)
            {
                _canvasGroup.interactable = true;
            }
        }

        public void OnClickLogin()
        {
            // int.Parse throws a FormatException when the ID box is empty or not numeric.
            _app.BattleDebugLoginStart(int.Parse(_inputField.text), _ipaddrInputField.text);
        }

        public void OnClickSutoLocalLogin()
        {
            // Same as OnClickLogin, but with this machine's server (ServerConfig's default) instead of the typed one.
            _app.BattleDebugLoginStart(int.Parse(_inputField.text), ServerConfig.defaultServer);
        }
    }
}
