/*
 * A serializable, savable singleton that holds one uuid string, which stays empty until something
 * assigns it.
 */
using UnityEngine;
using System;

namespace Jalriren.Core {
    [System.Serializable]
    public class TemporaryLoginID : SavableSingleton<TemporaryLoginID> {
        public string uuid = string.Empty;
    }
}
