using System.IO;
using System;
using System.Security.Cryptography;
using UnityEngine;


/// <summary>
/// Encrypts the save with Rijndael, a key taken from the device UUID and a fixed IV, so a save
/// moved to another device fails to decrypt and Prefs falls back to defaults.
/// </summary>
public class SimpleAES {
	// initialization vector used with the Key
    private byte[] IV = {169,192, 111, 19, 25, 27, 3 , 6 , 9, 27, 21 ,112 ,179, 132, 214, 56 };
		
    // uses device uuid as Encryption Key
    private byte[] Key;
 
    // Encryptor object
    private RijndaelManaged rm; 

    public SimpleAES() {
        //This is our encryption method
        rm = new RijndaelManaged();
		
		// create Key from device uuid
		var uuid = Native.GetUUID();
		Key = new byte[32];
		
		int i, j = 0;
		// Uses the first 32 non-dash characters of the UUID as key bytes; a standard 36-character
		// UUID has exactly 32. A shorter one throws.
		for (i = 0; i < 32; ++i) {
			while (uuid[j] == '-') ++j;							// skip the dashes
			Key[i] = (byte)uuid[j++];
		}
		
		rm.Key = Key;
		rm.IV = IV;
	}
	
   
    //Encrypt
    public byte[] Encrypt(byte[] input) {
		MemoryStream ms = new MemoryStream();
		var ncs = new CryptoStream(ms, rm.CreateEncryptor(), CryptoStreamMode.Write);
		ncs.Write(input, 0, input.Length);
		ncs.FlushFinalBlock();
		// Rewinds so the ciphertext can be read back from the start.
		ms.Position = 0;
		byte[] result = new byte[ms.Length];
		ms.Read(result, 0, result.Length);
		ncs.Close();
		ms.Close();

		return (result);
    }
 
 
    //Decrypt
    public byte[] Decrypt(byte[] input) {
		try {
			// pass in encrypted data as stream
			var ms = new MemoryStream(input);
			var ncs = new CryptoStream(ms, rm.CreateDecryptor(), CryptoStreamMode.Read);
			var sr = new BinaryReader(ncs);
			
			// reads the decrypted data from the stream
			byte[] data = sr.ReadBytes(32768); // hardcode to max size of save file
        	return (data);
		} catch (Exception exc) {
			Debug.Log("Decrypt: " + exc.Message);
			return (null);
		}
    }
}
