/*
 * Resolves game assets and save paths on disk, relative to the folder two levels above
 * Application.dataPath. ResetFileLoad must run first. It scans for numbered patch folders p001 to
 * p999 and records the highest one in LastNum. It then reads env.txt, or an encrypted env.cof,
 * into static settings for the material folder, company, title and save location. Lookups search
 * the patch folders from the highest number down, then fall back to the material folder, or to
 * SavePath for SaveData. For PNGs they also accept a .psm file, whose first byte is adjusted on
 * load.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

public class FileLoad : MonoBehaviour
{
    /// <summary>
    /// Fallback texture for LoadTexture2D: a single fully transparent pixel, rebuilt in Awake, in
    /// ResetFileLoad and on each failed load.
    /// </summary>
    private static Texture2D _clear;
    /// <summary>
    /// Highest patch folder number found by PatchFileSarch. Lookups count down from it, and while
    /// it is 0 they go straight to the fallback folder.
    /// </summary>
    private static int LastNum = 0;
    private static bool[] FileFind = new bool[1000];
    /// <summary>
    /// LoadTexture2D sets this true before a read, and FileByteLoad sets it false when no file
    /// exists, which is how LoadTexture2D detects a miss.
    /// </summary>
    private static bool ChackLastReadSucssece = false;
    /// <summary>
    /// Defaults for the env keys Brand, Title and Material. SavePath and the fallback lookups read
    /// them.
    /// </summary>
    public static string CompanyName = "Brand";
    public static string GameName = "Title";
    public static string MaterialName = "GameMaterial";
    /// <summary>
    /// 999 means no save path is configured. EnvSet sets 0 or 3, with SavePathst holding the
    /// configured path text.
    /// </summary>
    private static int SavePathsw = 999;
    private static string SavePathst = string.Empty;
    private static int FirstReadChack = 999;

    void Awake()
    {
        _clear = new Texture2D(1, 1);
        _clear.SetPixel(0, 0, new Color(0, 0, 0, 0));
        _clear.Apply();
    }

	public static void ResetFileLoad()
    {
        // Neither step reads what the other sets, but both must finish before any lookup is
        // correct.
        PatchFileSarch();
        ChackENV();
        _clear = new Texture2D(1, 1);
        _clear.SetPixel(0, 0, new Color(0, 0, 0, 0));
        _clear.Apply();
        Debug.Log("FileLoad Setting");
    }

    private static void ChackENV()
    {
        string GetFile = string.Empty;
        string GetName = string.Empty;
        string[] GetPath;

        GetName = "env.txt";
        // env.txt is tried beside the game folder first, then in a literal GameMaterial subfolder,
        // regardless of MaterialName.
        GetFile = Application.dataPath + "/../../" +  GetName;
        if (!File.Exists(GetFile))
        {
            GetFile = Application.dataPath + "/../../GameMaterial/" + GetName;
        }

        if (File.Exists(GetFile))
        {
            FileInfo fileinfo = new FileInfo(GetFile);
            try
            {
                using ( StreamReader sr = new StreamReader( fileinfo.OpenRead() , Encoding.UTF8) )
                {
                    // Splitting on both '\r' and '\n' with empty entries removed handles CRLF and
                    // LF line endings alike.
                    GetPath = sr.ReadToEnd().Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                    EnvSet(GetPath);
                }
            }
            catch (FileNotFoundException)
            {
            }
        }
        else
        {
            // env.cof is read only when no env.txt exists. Its whole content is Base64 text
            // decrypted by DecryptString. Unlike the env.txt branch there is no try here, so
            // decryption errors propagate to the caller.
            GetName = "env.cof";
            GetFile = Application.dataPath + "/../../" +  GetName;
            if (!File.Exists(GetFile))
            {
                GetFile = Application.dataPath + "/../../GameMaterial/" + GetName;
            }

            if (File.Exists(GetFile))
            {
                StreamReader srs = new StreamReader(GetFile);
                string wdat2 = srs.ReadToEnd();
                srs.Close();
                string GetConfString = DecryptString(wdat2, "pass");
                GetPath = GetConfString.Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
                // The first decrypted line becomes the material folder name, and a later Material=
                // line in EnvSet can still override it.
                MaterialName = GetPath[0];
                EnvSet(GetPath);
            }
        }
       Debug.Log("MaterialName=" + MaterialName);
    }

    private static void EnvSet(string[] GetPath)
    {
        int i;
        string[] GetPH;
        for (i = 0; i < GetPath.Length; i++)
        {
            // Splitting on '=' as well means Title=Game gives [Title, Game]. Any further '=' in a
            // value cuts it short, and lines without a value are ignored.
            GetPH = GetPath[i].Split("\r\n=".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            if (GetPH.Length > 1)
            {
                if (GetPH[0] == "sp00" || GetPH[0] == "sp0")
                {
                    SavePathsw = 0;
                    SavePathst = GetPH[1];
                    // sp0 wins outright: moving i past the end stops the scan, so later keys,
                    // including Brand and Title, are not read. sp3 does not stop the scan, so a
                    // later sp3 or sp0 replaces it.
                    i = GetPath.Length;
                }
                else if (GetPH[0] == "sp01" || GetPH[0] == "sp1")
                {
                    // sp1, sp2, sp4 and sp5 are recognised but change nothing.
                    continue;
                }
                else if (GetPH[0] == "sp02" || GetPH[0] == "sp2")
                {
                    continue;
                }
                else if (GetPH[0] == "sp03" || GetPH[0] == "sp3")
                {
                    SavePathsw = 3;
                    SavePathst = GetPH[1];
                }
                else if (GetPH[0] == "sp04" || GetPH[0] == "sp4")
                {
                    continue;
                }
                else if (GetPH[0] == "sp05" || GetPH[0] == "sp5")
                {
                    continue;
                }
                else if (GetPH[0] == "Brand" || GetPH[0] == "brand")
                {
                    CompanyName = GetPH[1];
                }
                else if (GetPH[0] == "Title" || GetPH[0] == "title")
                {
                    GameName = GetPH[1];
                }
                else if (GetPH[0] == "Material" || GetPH[0] == "material")
                {
                    MaterialName = GetPH[1];
                }
            }
        }
        Debug.Log("SavePath=" + SavePathsw + "/" + SavePathst);
    }

    public static string DecryptString(string sourceString, string password)
    {
        byte[] key, iv;
        RijndaelManaged rijndael = new RijndaelManaged();
        // KeySize and BlockSize are in bits and are divided by 8, so RijndaelManaged's defaults of
        // 256 and 128 give a 32-byte key and a 16-byte IV.
        GenerateKeyFromPassword(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
        rijndael.Key = key;
        rijndael.IV = iv;
        // The input must be Base64 or FormatException is thrown. A wrong password or corrupted
        // data can also throw from TransformFinalBlock.
        byte[] strBytes = System.Convert.FromBase64String(sourceString);
        ICryptoTransform decryptor = rijndael.CreateDecryptor();
        byte[] decBytes = decryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
        decryptor.Dispose();
        // Decrypted bytes are read as UTF-8, the same encoding used to read env.txt.
        return System.Text.Encoding.UTF8.GetString(decBytes);
    }

    private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
    {
        // The salt is fixed, so a given password always derives the same key and IV.
        byte[] salt = System.Text.Encoding.UTF8.GetBytes("saltは必ず8バイト以上");
        // Rfc2898DeriveBytes implements PBKDF2. Consecutive GetBytes calls continue one output
        // stream, so the IV is the bytes that follow the key.
        Rfc2898DeriveBytes r = new Rfc2898DeriveBytes(password, salt);
        r.IterationCount = 1000;
        key = r.GetBytes(keySize / 8);
        iv = r.GetBytes(blockSize / 8);
    }

	private static void PatchFileSarch()
    {
        int i;
        string SaveFile= string.Empty;
        string tmp = string.Empty;
        for (i = 0; i < FileFind.Length; i++)
        {
            FileFind[i] = false;
        }
        // Index 0 is never used. Names are zero-padded to three digits: i=7 gives p007, i=42 gives
        // p042 and i=123 gives p123.
        for (i = 1; i < FileFind.Length; i++)
        {
            if (i < 10)
            {
                tmp = "p00" + i;
            }
            else if ( i < 100)
            {
                tmp = "p0" + i;
            }
            else
            {
                tmp = "p" + i;
            }
            SaveFile = Application.dataPath + "/../../" + tmp;
            if (Directory.Exists(SaveFile))
            {
                // Because the scan runs upward, LastNum ends as the highest existing folder, and
                // gaps in the numbering are allowed.
                FileFind[i] = true;
                LastNum = i;
            }
        }
	}

    private static byte[] LoadBytes(string path)
    {
        // Opening throws if the file is missing. The callers in this class check existence first.
        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader reader = new BinaryReader(fs);
        byte[] buf = reader.ReadBytes((int)reader.BaseStream.Length);
        reader.Close();
        return buf;
    }

    private static byte[] LoadBytesDec(string path)
    {
        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader reader = new BinaryReader(fs);
        byte[] buf = reader.ReadBytes((int)reader.BaseStream.Length);
        reader.Close();
        // The first byte is reduced by 100 before use. For example 237 becomes 137, and 37 becomes
        // 193 because the byte cast wraps. An empty file throws here.
        buf[0] = (byte)(buf[0] - 100);

        return buf;
    }

    private static byte[] FileByteLoad(string folderName ,string fileName,string fileNameEX)
    {
        int i;
        string SaveFile = string.Empty;
        string tmp = string.Empty;
        bool isFind = false;
        bool isPSM=false;
        // Counting down from LastNum means the highest-numbered patch folder holding the file
        // wins. Setting i to 0 ends the loop at the first hit.
        for (i = LastNum; i > 0; i--)
        {
            if (i < 10)
            {
                tmp = "p00" + i;
            }
            else if (i < 100)
            {
                tmp = "p0" + i;
            }
            else
            {
                tmp = "p" + i;
            }
            SaveFile = Application.dataPath + "/../../" + tmp + "/" + folderName + "/" + fileName + fileNameEX;
            if (File.Exists(SaveFile))
            {
                isFind = true;
                i = 0;
            }
            else if (fileNameEX == ".png")
            {
                // For .png requests only, a .psm file in the same folder is accepted, but a .png
                // there is checked first.
                SaveFile = Application.dataPath + "/../../" + tmp + "/" + folderName + "/" + fileName + ".psm";
                if (File.Exists(SaveFile))
                {
                    isFind = true;
                    isPSM = true;
                    i = 0;
                }
            }
        }
        if (!isFind)
        {
            // Used when no patch folder has the file: the material folder, or for SaveData the
            // configured save path, with no folder name appended.
            SaveFile = Application.dataPath + "/../../" + FileLoad.MaterialName + "/" + folderName + "/" + fileName + fileNameEX;
            if (folderName == "SaveData")
            {
                SaveFile = SavePath() + "/" + fileName + fileNameEX;
            }
            if (File.Exists(SaveFile))
            {
                isFind = true;
            }
            else if (fileNameEX == ".png")
            {
                SaveFile = Application.dataPath + "/../../" + FileLoad.MaterialName + "/" + folderName + "/" + fileName + ".psm";
                if (folderName == "SaveData")
                {
                    SaveFile = SavePath() + "/" + fileName + ".psm";
                }
                if (File.Exists(SaveFile))
                {
                isFind = true;
                isPSM = true;
                }
            }
        }
        if (!isFind)
        {
            // A miss clears the flag that LoadTexture2D checks and returns null.
            ChackLastReadSucssece = false;
            return null;
        }
        // A .psm hit is read through LoadBytesDec, and anything else as raw bytes.
        if (isPSM)
        {
            return LoadBytesDec(SaveFile);
        }
        else
        {
            return LoadBytes(SaveFile);
        }
    }

    /// <summary>
    /// Builds a mono clip from the left channel only, whatever the WAV channel count. A missing
    /// file gives null.
    /// </summary>
    public static AudioClip LoadAudioFile(string folderName , string fileName)
    {
        byte[] buf;
        buf = FileByteLoad(folderName, fileName, ".wav");
        if (buf == null)
        {
            return null;
        }
        WWUtils.Audio.WAV wav = new WWUtils.Audio.WAV(buf);
        // The clip is created with one channel and streaming off, then filled from offset 0 with
        // the left-channel samples.
        AudioClip ac = AudioClip.Create("bg_com", wav.SampleCount, 1, wav.Frequency, false, false);
        ac.SetData(wav.LeftChannel, 0);
        return ac;
    }

    public static Texture2D LoadTexture2D(string folderName, string fileName)
    {
        ChackLastReadSucssece = true;
        // LoadImage resizes this zero-sized placeholder to the size of the decoded image.
        Texture2D tex = new Texture2D(0, 0);
        byte[] buf = FileByteLoad(folderName, fileName , ".png");
        if (buf!=null)
        {
            tex.LoadImage(buf);
            // Repeat wrapping and point filtering give tiled, unsmoothed sampling.
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Point;
        }

        // On a miss the placeholder is destroyed and a new transparent 1x1 texture is returned.
        // Each miss replaces _clear with a new one.
        if (tex == null || !ChackLastReadSucssece)
        {
            Destroy(tex);
            _clear = new Texture2D(1, 1);
            _clear.SetPixel(0, 0, new Color(0, 0, 0, 0));
            _clear.Apply();
            tex = _clear;
        }
        return tex;
    }

    public static FileInfo Filepathinfo(string folderName, string fileName)
    {
        string SaveFile = string.Empty;
        string tmp = string.Empty;
        bool isFind = false;
        int i;
        // Uses the same patch search as FileByteLoad, but fileName must already include its
        // extension, and no .psm alternative is tried.
        for (i = LastNum; i > 0; i--)
        {
            if (i < 10)
            {
                tmp = "p00" + i;
            }
            else if (i < 100)
            {
                tmp = "p0" + i;
            }
            else
            {
                tmp = "p" + i;
            }
            SaveFile = Application.dataPath + "/../../" + tmp + "/" + folderName + "/" + fileName;
            if (File.Exists(SaveFile))
            {
                isFind = true;
                i = 0;
            }
        }
        // The fallback path is returned without an existence check, so the FileInfo can point at a
        // missing file. Check Exists before reading it.
        if (!isFind)
        {
            SaveFile = Application.dataPath + "/../../" + FileLoad.MaterialName + "/" + folderName + "/" + fileName;
            if (folderName == "SaveData")
            {
                SaveFile = SavePath() + "/" + fileName;
            }
        }

        return new FileInfo(SaveFile);
    }

	public static bool SarchPic(string folderName , string fileName)
    {
        int i;
        string SaveFile = string.Empty;
        string tmp = string.Empty;
        string exname = ".png";
        bool b = false;
        // Follows FileByteLoad's search order but only reports whether a .png or .psm exists. It
        // reads nothing.
        for (i = LastNum; i > 0; i--)
        {
            if (i < 10)
            {
                tmp = "p00" + i;
            }
            else if (i < 100)
            {
                tmp = "p0" + i;
            }
            else
            {
                tmp = "p" + i;
            }
            SaveFile = Application.dataPath + "/../../" + tmp + "/" + folderName + "/" + fileName + exname;
            if (File.Exists(SaveFile))
            {
                b = true;
                i = 0;
            }
            else if (exname == ".png")
            {
                SaveFile = Application.dataPath + "/../../" + tmp + "/" + folderName + "/" + fileName + ".psm";
                if (File.Exists(SaveFile))
                {
                    b = true;
                    i = 0;
                }
            }
        }
        if (!b)
        {
            SaveFile = Application.dataPath + "/../../" + FileLoad.MaterialName + "/" + folderName + "/" + fileName + exname;
            if (folderName == "SaveData")
            {
                SaveFile = SavePath() + "/" + fileName + exname;
            }
            if (File.Exists(SaveFile))
            {
                b = true;
            }
            else if (exname == ".png")
            {
                SaveFile = Application.dataPath + "/../../" + FileLoad.MaterialName + "/" + folderName + "/" + fileName + ".psm";
                if (folderName == "SaveData")
                {
                    SaveFile = SavePath() + "/" + fileName + ".psm";
                }
                if (File.Exists(SaveFile))
                {
                    b = true;
                }
            }
        }
        return b;
	}

    public static string GamePath()
    {
        // The same base folder that FileByteLoad falls back to.
        return Application.dataPath + "/../../" + FileLoad.MaterialName;
    }

    public static string SavePath()
    {
        string SaveFile = string.Empty;
        // Default save location under the user's Personal folder, built from the company, title
        // and material names.
        SaveFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Library/Application Support/" + FileLoad.CompanyName + "/" + FileLoad.GameName + "/" + FileLoad.MaterialName + "/SaveData";
        // Both sp0 and sp3 from EnvSet replace the default with the configured text.
        if (SavePathsw == 3)
        {
            SaveFile = SavePathst;
        }
        if (SavePathsw == 0)
        {
            SaveFile = SavePathst;
        }
        // %home% expands to the Personal folder plus a trailing slash, so %home%Saves becomes
        // <Personal>/Saves. %assets% and %asset% expand to the folder two levels above dataPath.
        SaveFile = SaveFile.Replace("%home%", System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/");
        SaveFile = SaveFile.Replace("%assets%", Application.dataPath + "/../../");
        SaveFile = SaveFile.Replace("%asset%", Application.dataPath + "/../../");
        SaveFile = SaveFile.Replace("%assets%", Application.dataPath + "/../");
        SaveFile = SaveFile.Replace("%asset%", Application.dataPath + "/../");
        return SaveFile;
    }
}
