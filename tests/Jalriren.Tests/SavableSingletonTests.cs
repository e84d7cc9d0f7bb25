/*
 * Checks that Settings written through Save survive a simulated app restart and are stored without
 * their field names in readable form. The static constructor points UNITY_PERSISTENT_DATA_PATH at
 * a new temp folder before any test touches PlayerPrefs, so runs share no saved file. Restart
 * clears the singleton's private static instance and reloads PlayerPrefs, so the next Instance
 * read must load from storage.
 */
using System;
using System.IO;
using System.Reflection;
using Jalriren.Core;
using UnityEngine;
using Xunit;

namespace Jalriren.Tests
{
    public class SavableSingletonTests
    {
        static SavableSingletonTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "jalriren-tests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>As a restart of the app: the instance in memory is gone and PlayerPrefs is read from its file.</summary>
        static void Restart<T>() where T : SavableSingleton<T>, new()
        {
            typeof(SavableSingleton<T>).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(PlayerPrefs).GetMethod("Reload", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void SavedSettingsComeBackEncryptedAfterARestart()
        {
            Settings.Instance.garden_party_num = 3;
            Settings.Instance.volumes.bgm = 0.25f;
            Settings.Instance.worldNewMessageIsDisp = false;
            Settings.Instance.Save();

            var stored = PlayerPrefs.GetString(typeof(Settings).FullName);
            Assert.NotEmpty(stored);
            // The stored string must not contain a field name, as plain JSON would.
            Assert.DoesNotContain("garden_party_num", stored);

            Restart<Settings>();

            Assert.Equal(3, Settings.Instance.garden_party_num);
            Assert.Equal(0.25f, Settings.Instance.volumes.bgm);
            Assert.False(Settings.Instance.worldNewMessageIsDisp);
        }
    }
}
