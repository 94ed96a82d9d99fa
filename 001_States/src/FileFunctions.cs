/*
 * Stores save files on disk encrypted with Rijndael and serialized through a shared protobuf-net
 * model. It also packs several of these encrypted files into one stream and unpacks such a stream
 * again. InitCrypto must supply the key and vector before any read, write or unpack, because every
 * cipher here is built from those two static fields. Writes go to a shared temp file that is then
 * copied over the target. The packed format is a name header, a version, a file count, then each
 * file's length followed by its encrypted bytes; unpacking reads the first entry as General and
 * the rest as Campaign saves.
 */
using System;
using System.IO;
using System.Collections.Generic;


using UnityEngine;
using SaveData;
using System.Security.Cryptography;
using ProtoBuf.Meta;

public static class FileFunctions
{
	/// <summary>
	/// Carries an ErrorCode, and Message returns that code's name, so callers can tell failures
	/// apart without parsing text.
	/// </summary>
	public class FileCollectionException : Exception
	{
		public ErrorCode errorCode;
		public enum ErrorCode
		{
			CantReadStream,
			CantWriteStream,
			SaveNewerThanGame,
			StreamCorrupt,
			FileLengthCorrupt,
			NoDirectoryFound,
			NoFileFound,
		}
		
		public FileCollectionException ()
		{
		}
		
		public static FileCollectionException Create(ErrorCode eCode)
		{
			var e = new FileCollectionException ();
			e.errorCode = eCode;
			return e;
		}
		
		public override string Message {
			get
			{
				return errorCode.ToString();
			}
		}
	}
	
	private static byte[] cryptoKey;
	private static byte[] cryptoVector;
	/// <summary>
	/// Written at the start of every packed stream and compared on unpack to reject streams with a
	/// different header.
	/// </summary>
	private const string GameName = "kopp2 save";
	
	private static RuntimeTypeModel model;
	
	static FileFunctions()
	{
		
		// With AutoCompile off, the model does not compile serializers at runtime. With implicit
		// zero defaults off, zero values are written instead of being treated as omitted defaults.
		model = TypeModel.Create();
		model.AutoCompile = false;
		model.UseImplicitZeroDefaults = false;
	}
	
	public static void InitCrypto(byte[] key, byte[] vector)
	{
		cryptoKey = key;
		cryptoVector = vector;
	}
	
	public static string FilePath(string filename)
	{
		return Application.persistentDataPath + "/" + filename;
	}
	
	public static void WriteToFile<T>(string filename, T contents) where T : SaveFile
	{
		string fullPath = FilePath(filename);
		// Every write uses this one temp path, so two writes must not overlap.
		string tmpFullPath = FilePath("temp.bin");
		
		DirectoryInfo folder = new DirectoryInfo(tmpFullPath).Parent;
		if (!folder.Exists)
		{
			folder.Create();
		}
		
		// Stamped with 10, the same number PackFileCollection writes as its format version.
		contents.CompabilityVersion = 10;
		
		FileInfo file = new FileInfo(tmpFullPath);
		using (FileStream fs = file.Open(FileMode.Create, FileAccess.Write, FileShare.None))
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();
			ICryptoTransform encryptor = rijndaelCipher.CreateEncryptor(cryptoKey, cryptoVector);
			
			// Disposing the CryptoStream flushes the final padded block before the file stream
			// closes; without it the file would be cut short.
			using (CryptoStream csEncrypt = new CryptoStream(fs, encryptor, CryptoStreamMode.Write))
			{
				model.Serialize(csEncrypt, contents);
			}
		}
		
		// The target is overwritten only after the temp file is complete, so a failed
		// serialization leaves the previous save in place. A failed copy is logged and tried once
		// more; a second failure propagates.
		try
		{
			file.CopyTo(fullPath, true);
		}
		catch (IOException e)
		{
			Debug.LogError(e.ToString());
			
			file.CopyTo(fullPath, true);
		}
	}
	
	public static T ReadFromFile<T>(string filename) where T : SaveFile, new()
	{
		
		// A missing folder or file produces a new save whose fileName is the requested name. A
		// save read from disk keeps whatever fileName was serialized in it.
		Func<T> createNewSavefile = () => {
			T newsave = new T();
			newsave.fileName = filename;
			return newsave;
		};
		
		try
		{
			string fullPath = FilePath(filename);
			
			DirectoryInfo folder = new DirectoryInfo(fullPath).Parent;
			FileInfo file = new FileInfo(fullPath);
			
			if (!folder.Exists)
				return createNewSavefile();
			
			if (!file.Exists)
				return createNewSavefile();
			
			RijndaelManaged rijndaelCipher = new RijndaelManaged();
			ICryptoTransform decryptor = rijndaelCipher.CreateDecryptor(cryptoKey, cryptoVector);
			
			using (FileStream fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
			using (CryptoStream csEncrypt = new CryptoStream(fs, decryptor, CryptoStreamMode.Read))
			{
				return (T)model.Deserialize(csEncrypt, null, typeof(T));
			}

		}
		catch (Exception e)
		{
			// Any decryption or deserialization error is logged and rethrown, so a corrupt file is
			// never quietly replaced by a new save.
			Debug.LogError("Reading from file failed: " + e);

			throw;	
		}
	}
	
	/// <summary>
	/// Absent files are ignored and any error is only logged, so DeleteFile does not throw.
	/// </summary>
	public static void DeleteFile(string filename)
	{
		try
		{
			string fullPath = FilePath(filename);
			
			DirectoryInfo folder = new DirectoryInfo(fullPath).Parent;
			FileInfo file = new FileInfo(fullPath);
			
			if (!folder.Exists)
				return;
			
			if (!file.Exists)
				return;
			
			file.Delete();
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to delete file: " + e);
		}
	}
	
	/// <summary>
	/// Each entry is copied exactly as stored, still encrypted, and UnpackFileCollection decrypts
	/// it. Two files of 1000 and 500 bytes give the header string, 10, 2, then 1000 and its bytes,
	/// then 500 and its bytes. The first filename must be the General save, because unpacking reads
	/// entry one as General.
	/// </summary>
	public static void PackFileCollection(Stream oStream, List<string> filenames)
	{
		if (!oStream.CanWrite)
		{
			throw FileCollectionException.Create(FileCollectionException.ErrorCode.CantWriteStream);
		}
		
		BinaryWriter writer = new BinaryWriter(oStream, System.Text.Encoding.UTF8);
		writer.Write(GameName);
		long saveVersion = 10L;
		writer.Write(saveVersion);
		writer.Write((long)filenames.Count);
		
		foreach(var filename in filenames)
		{
			string fullPath = FilePath(filename);
			DirectoryInfo folder = new DirectoryInfo(fullPath).Parent;
			FileInfo file = new FileInfo(fullPath);
			
			if (!folder.Exists)
			{
				throw FileCollectionException.Create(FileCollectionException.ErrorCode.NoDirectoryFound);
			}
			
			if (!file.Exists)
			{
				throw FileCollectionException.Create(FileCollectionException.ErrorCode.NoFileFound);
			}
			
			using (FileStream fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
			{
				writer.Write((long)fs.Length);

				byte[] buffer = new byte[4096];
				int read = 0;
				while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
				{
						writer.Write(buffer, 0, read);
				}
			}
		}
		// Closing the BinaryWriter also closes oStream.
		writer.Close();
	}
	
	public static SaveManager.SaveFileCollection UnpackFileCollection(Stream iStream)
	{
		if (!iStream.CanRead)
		{
			throw FileCollectionException.Create(FileCollectionException.ErrorCode.CantReadStream);
		}
		
		SaveManager.SaveFileCollection collection = new SaveManager.SaveFileCollection();
		collection.campaigns = new List<SaveData.Campaign>();
		
		BinaryReader reader = new BinaryReader(iStream, System.Text.Encoding.UTF8);
		string str;
		try
		{
			str = reader.ReadString();
		}
		catch (Exception)
		{
			throw FileCollectionException.Create(FileCollectionException.ErrorCode.StreamCorrupt);
		}
		
		if (str != GameName)
		{
			throw FileCollectionException.Create(FileCollectionException.ErrorCode.StreamCorrupt);
		}
		
		long saveVersion = reader.ReadInt64();
		const long CurrentSaveVersion = 10L;
		if (saveVersion > CurrentSaveVersion)
		{
			throw FileCollectionException.Create(FileCollectionException.ErrorCode.SaveNewerThanGame);
		}
		
		long filesSaved = reader.ReadInt64();
		// Streams declaring fewer than one or more than four entries are rejected as corrupt.
		if (filesSaved < 1 || filesSaved > 4)
		{
			throw FileCollectionException.Create(FileCollectionException.ErrorCode.StreamCorrupt);
		}
		
		bool generalDone = false;
		
		for (int i = 0; i < filesSaved; ++i)
		{
			long length = reader.ReadInt64();
			
			// A zero-length entry is skipped only after General has been read; a zero-length first
			// entry still goes to the deserializer.
			if (length == 0 && collection.general != null)
			{
				continue;
			}
			
			byte[] buffer = reader.ReadBytes((int)length);
			MemoryStream ms = new MemoryStream(buffer);
			
			RijndaelManaged rijndaelCipher = new RijndaelManaged();
			ICryptoTransform encryptor = rijndaelCipher.CreateDecryptor(cryptoKey, cryptoVector);

			using (CryptoStream csEncrypt = new CryptoStream(ms, encryptor, CryptoStreamMode.Read))
			{
				if (generalDone == false)
				{
					collection.general = (General)model.Deserialize(csEncrypt, null, typeof(General));	
					generalDone = true;
				}
				else 
				{
					collection.campaigns.Add((SaveData.Campaign)model.Deserialize(csEncrypt, null, typeof(SaveData.Campaign)));	
				}
			}
		}
		
		{
			// Removes save names in General whose campaign file was not in the stream, so the list
			// names only campaigns that were unpacked.
			var nameFailures = new List<int>();
			foreach (var namePair in collection.general.SaveGameNames)
			{
				var campaign = collection.campaigns.Find(X => X.fileName == namePair.Value);
				if (campaign == null)
				{
					nameFailures.Add(namePair.Key);
				}
			}
			
			foreach (var failNumber in nameFailures)
			{
				collection.general.SaveGameNames.Remove(failNumber);
			}
			
			
			// Extra trailing bytes are only logged, not treated as an error, and the input stream
			// is closed in both cases.
			if (iStream.ReadByte() != -1) { Debug.LogError("End of stream expected"); }
			iStream.Close();
			
			return collection;
		}
	}

	/// <summary>
	/// Extension shortcuts that use the save's own fileName.
	/// </summary>
	public static void SaveToDisk(this SaveFile savefile)
	{
		WriteToFile(savefile.fileName, savefile);
	}
	
	public static void Delete(this SaveFile savefile)
	{
		DeleteFile(savefile.fileName);
	}
	
}
