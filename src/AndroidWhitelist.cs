/*
 * Gates an Android beta on a key. GetKey loads a saved key or opens the on-screen keyboard, and
 * IsWhiteListCheckWaitingOnInput is polled until input is finished. The key is then hashed with a
 * random number and sent to the server. The server callback sets the whitelisted flag and either
 * saves the key file or deletes it. The static checker from InitWhitelistCheck holds the shared
 * instance.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;
using System.Security.Cryptography;

public class AndroidWhitelist
{
	public static AndroidWhitelist checker;
	
	private readonly string KEYFILE = Application.persistentDataPath + @"/sncbeta.key";
	private TouchScreenKeyboard m_input;
	
	private int m_numberToHash;
	private string m_key = string.Empty;
	private string m_keyHash = string.Empty;
	private bool m_whitelisted;
	private bool m_waitingOnServer;

	public AndroidWhitelist()
	{
		this.m_whitelisted = false;
		this.m_waitingOnServer = false;
	}
	
	public static void InitWhitelistCheck()
	{
		AndroidWhitelist.checker = new AndroidWhitelist();
	}
	
	/// <summary>
	/// Returns true while the server reply is pending, while the keyboard is still open, and also
	/// when no key and no keyboard exist yet. Once the keyboard finishes or is canceled, its text
	/// is used as the key and the server check starts within this same call.
	/// </summary>
	public bool IsWhiteListCheckWaitingOnInput()
	{
		bool status = true;
		
		if ( this.m_waitingOnServer )
		{
			return true;
		}
		
		if ( this.m_key != string.Empty )
		{
			status = false;
		}
		else if ( this.m_input != null )
		{
			if ( this.m_input.done || this.m_input.wasCanceled )
			{
				this.m_key = this.m_input.text;
				this.GenerateKeyPair();
				status = false;
				
				this.IssueServerCheck();
			}
		}
		
		return status;
	}
	
	/// <summary>
	/// The server receives both the random number and the SHA1 of the UTF-8 key followed by that
	/// number in decimal. This lets the server recompute the hash without the key being sent.
	/// </summary>
	private void GenerateKeyPair()
	{
		//random number
		this.m_numberToHash = UnityEngine.Random.Range(0, 1000000);
		
		// Stick it together with the key
		string pair = this.m_key + this.m_numberToHash.ToString();
		
		// encode pair in bytes using UTF encoding
		byte[] pairAsBytes = Encoding.UTF8.GetBytes(pair);

		//pass pair bytes into hash function
		SHA1 sha1Hasher = SHA1.Create();
		byte[] hashBytes = sha1Hasher.ComputeHash(pairAsBytes);
		
		//new string
		StringBuilder hashString = new StringBuilder();
		foreach(byte b in hashBytes) {
			// Each byte is written as uppercase hex with no zero padding, so 0x0A becomes "A" and
			// 0xAB becomes "AB". The server has to build its string the same way.
			hashString.AppendFormat("{0:X}", b);
		}
		
		//set hash value
		this.m_keyHash = hashString.ToString();
	}
	
	public bool IsWaitingForServer()
	{
		return this.m_waitingOnServer;
	}
	
	private void IssueServerCheck()
	{
		// A key equal to this literal is marked whitelisted at once with no server request. The
		// callback does not run, so no key file is written.
		if ( this.m_key.Equals( "BETA_KEY_PLACEHOLDER" ) )
		{
			this.m_whitelisted = true;
			return;
		}
		
		this.m_waitingOnServer = true;
		Main.GetInstance().GetServer().CheckBetaKey( this.m_numberToHash, this.m_keyHash, this.BetaKeyCallabck );
	}
	
	public void GetKey(bool retryEntry)
	{
		if ( File.Exists( KEYFILE ) )
		{
			// Only the first line of the file is taken as the key. The file holds what
			// WriteKeyFile wrote.
			StreamReader reader = new StreamReader( KEYFILE );
			reader.BaseStream.Position = 0;
			this.m_key = reader.ReadLine();
			reader.Close();
			
			this.GenerateKeyPair();
			this.IssueServerCheck();
		}
		else
		{
			DBG.Log("Opening keyboard");
			string text = retryEntry ? "Key Invalid! Please enter valid beta key" : "Please enter beta key";
			this.m_input = TouchScreenKeyboard.Open( text, TouchScreenKeyboardType.Default, false );
		}
	}
	
	public bool CheckIfWhitelisted()
	{
		return this.m_whitelisted;
	}
	
	private void BetaKeyCallabck( bool valid )
	{
		this.m_waitingOnServer = false;
		this.m_whitelisted = valid;
		
		if ( this.m_whitelisted )
		{
			this.WriteKeyFile();
		}
		else
		{
			// A key file may be left over from a previous beta, so remove it if it exists
			if ( File.Exists( KEYFILE ) )
			{
				this.RemoveKeyFile();
			}
		}
	}
	
	private void RemoveKeyFile()
	{
		if ( File.Exists( KEYFILE ) )
		{
			File.Delete( KEYFILE );
		}
	}
	
	private void WriteKeyFile()
	{
		StreamWriter writer = new StreamWriter( KEYFILE );
		writer.WriteLine( this.m_key );
		writer.Close();
	}	
}
