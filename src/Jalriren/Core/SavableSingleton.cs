/*
 * Base for per-type settings objects that load lazily from PlayerPrefs and save back there. The
 * first Instance access registers LitJSON converters and reads the string stored under the type's
 * full name. It then AES-decrypts the string and maps the JSON onto T; any decrypt or parse
 * failure falls back to new T(). Save serialises, encrypts and writes the current object. Reset
 * deletes the stored key and drops the cached instance, so the next access starts from defaults.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using LitJson;

namespace Jalriren.Core {
	public abstract class SavableSingleton<T> where T : SavableSingleton<T>, new() {
		/// <summary>
		/// One cached instance per closed generic type T.
		/// </summary>
		private static T instance;

		private const string AesIV = "YOUR_AES_IV_16CH";	// 16文字
		private const string AesKey = "YOUR_AES_KEY_16C";   // 16文字

		public static T Instance {
			get {
				if (SavableSingleton<T>.instance == null) {
					Debug.unityLogger.Log("新規作成");

					// LitJSONにてfloat型が変換出来なかった為登録しインポーターとエクスポーターの追加
					JsonMapper.RegisterExporter<float>((obj, writer) => writer.Write(Convert.ToDouble(obj)));
					JsonMapper.RegisterExporter<decimal>((obj, writer) => writer.Write(Convert.ToString(obj)));
					JsonMapper.RegisterImporter<double, float>(Convert.ToSingle);
					// Lets JSON integers fill long fields; decimal values are written as strings
					// and read back from strings.
					JsonMapper.RegisterImporter<int, long>(Convert.ToInt64);
					JsonMapper.RegisterImporter<string, decimal>(Convert.ToDecimal);

					var loadStr = PlayerPrefs.GetString(GetSaveKey());
					string jsonStr = string.Empty;
					
					// A missing key gives an empty string, which leads straight to new T().
					if (loadStr != string.Empty) {
						Debug.unityLogger.Log("load: " + loadStr);
						try {
							jsonStr = Decrypt(loadStr);
						} catch (Exception) {
							jsonStr = string.Empty;
						}
					}

					if (jsonStr.Length > 0) {
						try {
							SavableSingleton<T>.instance = JsonMapper.ToObject<T>(jsonStr);
						} catch (Exception) {
							SavableSingleton<T>.instance = new T();
						}
					} else {
						SavableSingleton<T>.instance = new T();
					}
				}
				return SavableSingleton<T>.instance;
			}
		}

		protected SavableSingleton() {
		}

		public void Save() {
			// The object is serialised as LitJSON maps it, then stored as Base64 of the AES output
			// under the type's full name.
			var json = JsonMapper.ToJson(this);
			var encStr = Encrypt(json);

			Debug.unityLogger.Log("save: " + GetSaveKey());
			
			PlayerPrefs.SetString(GetSaveKey(), encStr);
			PlayerPrefs.Save();
		}

		public void Reset() {
			PlayerPrefs.DeleteKey(GetSaveKey());
			SavableSingleton<T>.instance = null;
		}

		/// <summary>
		/// Renaming or moving T changes this key, so earlier saved data would no longer be found.
		/// </summary>
		private static string GetSaveKey() {
			return typeof(T).FullName;
		}

		/// <summary>
		/// AES方式のエンコード
		/// </summary>
		/// <param name="text">生の文字列</param>
		/// <returns>暗号化された文字列</returns>
		private static string Encrypt(string text) {

			// 暗号化アルゴリズムの初期化
			var aes = new AesManaged();
			aes.BlockSize = 128;
			aes.KeySize   = 128;
			// The UTF-8 bytes of both the IV and the key must be 16 long to match the 128-bit
			// sizes set above.
			aes.IV        = Encoding.UTF8.GetBytes( AesIV );
			aes.Key       = Encoding.UTF8.GetBytes( AesKey );

			// 各アルゴリズムはCBCとPKCS7
			aes.Mode      = CipherMode.CBC;
			aes.Padding   = PaddingMode.PKCS7;
			
			// 文字列をバイト型配列に変換
			byte[] src = Encoding.Unicode.GetBytes( text );
			
			using ( var encryptor = aes.CreateEncryptor() ) {
				// バイト型配列を暗号化
				byte[] encrypted = encryptor.TransformFinalBlock(src, 0, src.Length);
				
				// バイト型配列を文字列(Base64)に変換
				return Convert.ToBase64String(encrypted);
			}
        }
		
		/// <summary>
		/// AES方式のデコード
		/// </summary>
		/// <param name="text">暗号化された文字列</param>
		/// <returns>複合化された文字列</returns>
		private static string Decrypt(string text) {
			
            // 暗号化アルゴリズムの初期化
			var aes = new AesManaged();
			aes.BlockSize = 128;
			aes.KeySize   = 128;
			aes.IV        = Encoding.UTF8.GetBytes( AesIV );
			aes.Key       = Encoding.UTF8.GetBytes( AesKey );
			
			// 各アルゴリズムはCBCとPKCS7
			aes.Mode      = CipherMode.CBC;
			aes.Padding   = PaddingMode.PKCS7;
			
			// 文字列をバイト型配列に変換
			byte[] src = Convert.FromBase64String( text );
			
			using ( var decryptor = aes.CreateDecryptor() ) {
				// バイト型配列を複合化
				byte[] decrypted = decryptor.TransformFinalBlock(src, 0, src.Length);
				
				// バイト型配列を文字列に変換
				return Encoding.Unicode.GetString(decrypted);
			}
        }
	}
}
