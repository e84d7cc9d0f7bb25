/*
 * Singleton component that holds one public secret key string, without logic.
 */
using UnityEngine;

namespace Jalriren.Core
{
    public class SecretRoomKey : SavableSingleton<SecretRoomKey>
    {
        public string secretKey;
	}
}
