/*
 * Keeps one SaveDataGlobal for the whole game and mirrors it to a file under
 * Application.persistentDataPath, along with a backup copy. Awake loads the main file, falls back
 * to the backup, and otherwise starts from defaults. ExecSave writes a temporary file, reloads it
 * to check it, then rotates it into place so the previous main file becomes the backup. The AES
 * helpers define an alternative layout of IV and base64 ciphertext, selected by EnableEncrypt.
 * With it false, the file holds the JSON string as BinaryWriter writes it.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// セーブするデータ管理.
/// </summary>
public class SaveDataManager : SingletonMonoBehaviour<SaveDataManager>
{
    // AES暗号化キー（３２バイト）.
    static readonly string EncryptKey = "YOUR_32_BYTE_ENCRYPTION_KEY_HERE";
    // AES暗号化キー生成用パスワード文字数.
    static readonly int EncryptPasswordCount = 16;
    // AES暗号化キー生成用パスワード利用文字.
    static readonly string PasswordChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
    /// <summary>
    /// 62 characters; CreatePassword reduces random values into this range with a modulo.
    /// </summary>
    static readonly int PasswordCharsLength = PasswordChars.Length;

    // セーブデータの拡張子.
    static readonly string SavePathExtension = ".nyan";
    // セーブデータのバックアップ拡張子.
    static readonly string SavePathExtensionAddBackup = "_backup";
    // グローバルセーブデータの保存パス.
    static string SavePathGlobal = string.Empty;
    // グローバルセーブデータのバックアップ保存パス.
    static string SavePathGlobal_BK = string.Empty;

    // グローバルセーブデータ
    SaveDataGlobal _currentSaveData = new SaveDataGlobal();

    // 暗号化やめました
    static readonly bool EnableEncrypt = false;

    /// <summary>
    /// 現在のセーブデータを取得
    /// </summary>
    public static SaveDataGlobal GetCurrentSaveData()
    {
        // Uses Unity's object truth test, so this also yields null once the instance has been
        // destroyed.
        return SingletonMonoBehaviour<SaveDataManager>.Instance ? SingletonMonoBehaviour<SaveDataManager>.Instance._currentSaveData : null;
    }
    public SaveDataGlobal GetSaveData()
    {
        return _currentSaveData;
    }
    /// <summary>
    /// 新規データセット
    /// </summary>
    public void SetNewGame()
    {
    }

    /// <summary>
    /// 初期化。
    /// </summary>
    protected override void Awake()
    {
        // The paths are static and stay empty until this runs, so ExecSave before Awake would use
        // empty paths.
        base.Awake();

        // グローバルセーブデータ読み込み
        SavePathGlobal = Application.persistentDataPath + "/nekosen" + SavePathExtension;
        // The backup path is the main path with '_backup' appended after the extension.
        SavePathGlobal_BK = Application.persistentDataPath + "/nekosen" + SavePathExtension + SavePathExtensionAddBackup;

        // メインのセーブデータ取得
        SaveDataGlobal globalSaveData = ExecGloalLoad(SavePathGlobal);
        // If the main file is missing or unreadable, the backup is tried. If that also fails, a
        // fresh SaveDataGlobal is used, so _currentSaveData is non-null after Awake on every
        // branch.
        if (globalSaveData == null)
        {
            // メインのセーブデータがない場合バックアップを読み込んでみる
            if (IsExistsBackup())
            {
                // バックアップのセーブデータを取得
                globalSaveData = ExecGloalLoad(SavePathGlobal_BK);
                if (globalSaveData != null)
                {
                    // セーブデータが取れた
                    _currentSaveData = globalSaveData;
                }
                else
                {
                    // バックアップから読みだしてもセーブデータがない。バックアップ状態が壊れてた？

                    // バックアップも無い. 仕方ないので新規作成
                    _currentSaveData = new SaveDataGlobal();
                }
            }
            else
            {
                // バックアップが無いなら仕方ないので新規作成
                _currentSaveData = new SaveDataGlobal();
            }
        }
        else
        {
            // メインのセーブデータ読み出せた
            _currentSaveData = globalSaveData;
        }
    }

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    void Start()
    {

    }

    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    void Update()
    {

    }

    /// <summary>
    /// セーブ（バックアップロード付き）
    /// </summary>
    public static void ExecSave()
    {
        // グルーバルセーブデータのセーブ
        if (SingletonMonoBehaviour<SaveDataManager>.Instance == null)
        {
            return;
        }
        if (SingletonMonoBehaviour<SaveDataManager>.Instance.ExecGlobalSave() == false)
        {
            return;
        }
    }
    /// <summary>
    /// グローバルセーブを実行.
    /// </summary>
    bool ExecGlobalSave()
    {
        // Guards against a null instance so a save always writes a complete default record rather
        // than failing.
        if (_currentSaveData == null)
        {
            _currentSaveData = new SaveDataGlobal();
        }

        // シリアライズビットコンバータに変換.
        string json = JsonUtility.ToJson(_currentSaveData);

        string iv;
        string base64;
        EncryptAesBase64(json, out iv, out base64);

        byte[] iv_bytearr = Encoding.UTF8.GetBytes(iv);
        byte[] base64_bytearr = Encoding.UTF8.GetBytes(base64);

        // 暗号化バイトファイルに書き込み.
        string validSavePathGlobal = SavePathGlobal;
        string validSavePathGlobal_BK = SavePathGlobal_BK;

        // Writing to a separate temp file first means a failed write leaves the main and backup
        // files as they were.
        string tempSavePathGlobal = SavePathGlobal + "_temp";
        using (FileStream fileStream = new FileStream(tempSavePathGlobal, FileMode.Create, FileAccess.Write))
        {
            using (BinaryWriter binWriter = new BinaryWriter(fileStream))
            {
                // Encrypted layout: an int length, the IV bytes, an int length, then the base64
                // bytes. ExecGloalLoad reads them back in the same order.
                if (EnableEncrypt)
                {
                    binWriter.Write(iv_bytearr.Length);
                    binWriter.Write(iv_bytearr);
                    binWriter.Write(base64_bytearr.Length);
                    binWriter.Write(base64_bytearr);
                }
                else
                {
                    // BinaryWriter.Write(string) stores a length prefix followed by the UTF-8
                    // bytes, which matches ReadString in ExecGloalLoad.
                    binWriter.Write(json);
                }
            }
        }

        // 一時セーブデータの読み込みに問題ないか
        if (ExecGloalLoad(tempSavePathGlobal) == null)
        {
            // 失敗するようならゲームデータは書き出し成功してない
            Debug.Log("temp savedata file not found");
            // The temp file stays on disk here; the next save replaces it through FileMode.Create.
            return false;
        }

        // バックアップ置き換え
        if (System.IO.File.Exists(validSavePathGlobal_BK))
        {
            // The order matters because File.Move throws if the destination exists. The old backup
            // is deleted before the main file moves onto its name, and the main file moves away
            // before the temp file takes its place.
            System.IO.File.Delete(validSavePathGlobal_BK);
        }
        // メインファイルをバックアップに移動
        if (System.IO.File.Exists(validSavePathGlobal))
        {
            System.IO.File.Move(validSavePathGlobal, validSavePathGlobal_BK);
        }
        // ゲームのセーブファイル置き換え
        if (System.IO.File.Exists(tempSavePathGlobal))
        {
            // After this, the main file holds the new data and the backup holds the previous save;
            // the first save has no previous file, so no backup is made.
            System.IO.File.Move(tempSavePathGlobal, validSavePathGlobal);
        }

        return true;
    }

    /// <summary>
    /// グローバルロードを実行.
    /// </summary>
    public SaveDataGlobal ExecGloalLoad(string path)
    {
        // バイナリファイルのチェック.
        if (System.IO.File.Exists(path) == false)
        {
            // A missing file returns null without an exception, the same as a corrupt one.
            return null;
        }

        string json = string.Empty;
        byte[] ivByteArr = null;
        byte[] base64ByteArr = null;

        // Any exception while reading, decrypting or parsing, such as a truncated file, makes the
        // load return null, which Awake and ExecGlobalSave treat as unreadable.
        try
        {
            // バイトファイルの読み込み.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader binReader = new BinaryReader(fileStream))
                {
                    if (EnableEncrypt)
                    {
                        int length = binReader.ReadInt32();
                        ivByteArr = binReader.ReadBytes(length);
                        length = binReader.ReadInt32();
                        base64ByteArr = binReader.ReadBytes(length);
                    }
                    else
                    {
                        // Reads back the length-prefixed string that ExecGlobalSave wrote in the
                        // unencrypted mode.
                        json = binReader.ReadString();
                    }
                }
            }

            if (EnableEncrypt)
            {
                // シリアライズビットコンバーターに戻す.
                string iv = Encoding.UTF8.GetString(ivByteArr);
                string base64 = Encoding.UTF8.GetString(base64ByteArr);

                DecryptAesBase64(base64, iv, out json);
            }

            // The JSON becomes a new SaveDataGlobal; fields missing from the JSON take the values
            // set by the class's field initializers.
            return JsonUtility.FromJson<SaveDataGlobal>(json);
        }
        catch (Exception)
        {
            // 壊れたセーブデータは読めないものとして扱う.
            return null;
        }
    }

    // バックアップのデータがあるか?
    bool IsExistsBackup()
    {
        return System.IO.File.Exists(SavePathGlobal_BK);
    }

    /// <summary>
    /// バイト配列を暗号化して、base64でエンコード.
    /// </summary>
    public static void EncryptAesBase64(string json, out string iv, out string base64)
    {
        // シリアライズビットコンバータに変換.
        byte[] bytearr = Encoding.UTF8.GetBytes(json);

        byte[] encrypt;
        // The IV comes back as a 16-character string so it can be stored beside the ciphertext and
        // passed to DecryptAes later.
        EncryptAes(bytearr, out iv, out encrypt);
        base64 = Convert.ToBase64String(encrypt);
    }
    /// <summary>
    /// base64をデコードして、バイト配列を復号.
    /// </summary>
    public static void DecryptAesBase64(string base64, string iv, out string json)
    {
        try
        {
            // A malformed base64 string throws here and is turned into a null result by the catch
            // below.
            byte[] decodeBase64 = Convert.FromBase64String(base64);

            // シリアライズビットコンバーターに戻す.
            byte[] dec;
            DecryptAes(decodeBase64, iv, out dec);
            // DecryptAes fills a buffer as long as the ciphertext, so the shorter plaintext leaves
            // trailing zero bytes that Trim removes. Example: 20 bytes of JSON encrypt to 32 bytes
            // and decrypt into a 32-byte buffer ending in 12 zeros.
            json = Encoding.UTF8.GetString(dec).Trim('\0');
        }
        catch
        {
            // base64デコードに失敗.
            json = null;
        }
    }

    /// <summary>
    /// 暗号化.
    /// </summary>
    public static void EncryptAes(byte[] src, out string iv, out byte[] dst)
    {
        // 16 alphanumeric characters encode to 16 UTF-8 bytes, matching the 128-bit block size
        // that CBC needs for its IV.
        iv = CreatePassword(EncryptPasswordCount);

        dst = null;

        using (var aes = new RijndaelManaged())
        {
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            // KeySize 256 expects the UTF-8 bytes of EncryptKey to be exactly 32 long.
            aes.KeySize = 256;
            aes.BlockSize = 128;

            byte[] key = Encoding.UTF8.GetBytes(EncryptKey);
            byte[] vector = Encoding.UTF8.GetBytes(iv);

            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, vector))
            {
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(src, 0, src.Length);

                        // FlushFinalBlock writes the PKCS7-padded last block before the stream is
                        // read, so dst holds the full ciphertext, a multiple of 16 bytes.
                        cs.FlushFinalBlock();
                        dst = ms.ToArray();
                    }
                }
            }
        }
    }
    /// <summary>
    /// 複号
    /// </summary>
    public static void DecryptAes(byte[] src, string iv, out byte[] dst)
    {
        // Sized to the ciphertext, which is at least as long as the plaintext; the unused tail
        // stays zero for DecryptAesBase64 to trim.
        dst = new byte[src.Length];
        using (var aes = new RijndaelManaged())
        {
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            aes.KeySize = 256;
            aes.BlockSize = 128;

            byte[] key = Encoding.UTF8.GetBytes(EncryptKey);
            byte[] vector = Encoding.UTF8.GetBytes(iv);

            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, vector))
            {
                using (var ms = new MemoryStream(src))
                {
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // Decryption uses the same key, mode, padding and IV as EncryptAes; any
                        // mismatch throws here.
                        cs.Read(dst, 0, dst.Length);
                    }
                }
            }
        }
    }


    /// <summary>
    /// パスワードの生成
    /// </summary>
    /// <param name="count"></param>
    public static string CreatePassword(int count)
    {
        var password = new StringBuilder(count);

        using (var rng = new RNGCryptoServiceProvider())
        {
            byte[] buffer = new byte[4];
            // Runs count times; the loop direction has no effect on the result.
            for (int i = count - 1; i >= 0; i--)
            {
                rng.GetBytes(buffer);
                // Four random bytes form a uint, which is reduced modulo 62 to an index. For
                // example, 130 % 62 = 6 picks '6'.
                char c = PasswordChars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)PasswordCharsLength)];
                password.Append(c);
            }
        }
        return password.ToString();
    }
}
