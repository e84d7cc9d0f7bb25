/*
 * Turns the Unity application version string into a System.Version, with a 0.0 fallback so callers
 * never receive null.
 */
using System;
using UnityEngine;

namespace Jalriren.Proxy
{
    /// <summary>
    /// ログインでサーバーに送るアプリのバージョン
    /// </summary>
    public class VersionChecker
    {
        /// <summary>
        /// Application.version（例 "1.2.3"）。バージョンとして読めなければ 0.0。
        /// </summary>
        public Version GetVersion()
        {
            Version version;
            if (!Version.TryParse(Application.version, out version))
            {
                version = new Version(0, 0);
            }
            return version;
        }
    }
}
