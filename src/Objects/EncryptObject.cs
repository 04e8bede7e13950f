/*
 * Builds the encryption dictionary for a PDF standard security handler and encrypts strings and
 * streams with the key it derives. Callers set the passwords, permissions, encryption type and
 * file ID through the properties. MakeKey, or MakeKeyByRev6 for the AES-256 type, then fills the
 * O, U, P, R and V fields, the file key and m_IsEncrypt. The Encrypt overloads call MakeKey on
 * first use. For RC4 and AES-128 they derive a per-object key from m_ObjectID, so ObjectID must be
 * set before each call; AES-256 uses the file key directly. SetDictionary or WriteDictionary then
 * emit the stored parameters, and the static helpers at the end normalize AES-256 passwords.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using JalvoRia.PDF.Font;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// PDFの暗号化テーブルの作成
	/// </summary>
	public  class EncryptObject : PDFObject
	{
		/// <summary>
		/// The code only compares these members to pick key length, revision and cipher; their
		/// numeric values are never written out.
		/// </summary>
		public enum EncryptionType
		{
			NoPassword = 0,
			Acrobat3_RC4_40 = 1,
			Acrobat5_RC4_128 = 2,
			Acrobat6_RC4_128 = 3,
			Acrobat7_AES_128 = 4,
			Acrobat10_AES_256 = 6,
		};

		/// <summary>
		/// 権限ビットタイプ
		/// </summary>
		[Flags()]
		public enum Permit : uint
		{
			/// <summary>
			/// Bits 0 and 1 of P. Both key builders clear these bits whatever this flag holds, so
			/// it mainly serves as the default of m_PDFPermit, which grants no right.
			/// </summary>
			Initial = 3,
			Print = 4,
			Change = 8,
			Copy = 16,
			Comment = 32,
			/// <summary>
			/// Not read by the key builders. Bits 6 and 7 stay set in P because P starts from
			/// uint.MaxValue.
			/// </summary>
			Reserved7_8 = 192,
			FormField = 256,
			ContentAccess = 512,
			DocumentAssembly = 1024,
			/// <summary>
			/// Under revision 2 this flag sets the Print bit instead. Under revision 3 and later,
			/// leaving it out clears bit 11.
			/// </summary>
			PrintHigh = 2048,
			/// <summary>
			/// Not read either. The upper 20 bits of P stay set from uint.MaxValue.
			/// </summary>
			Reserved = 0xFFFFF000
		};

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public EncryptObject()
			: base()
		{
		}
		
		public override string ToString()
		{
			return base.ToString() + "(Encrypt)";
		}
		
		/// <summary>
		/// Write-only. MakeKey reads it only when it runs, so a change after the key exists has no
		/// effect until MakeKey is called again.
		/// </summary>
		public string OwnerPassword
		{
			set { this.m_OwnerPassword = value; }
		}

		public string UserPassword
		{
			set { this.m_UserPassword = value; }
		}

		public EncryptionType PDFEncryptionType
		{
			set { this.m_PDFEncryptionType = value; }
		}

		public Permit PDFPermit
		{
			set { this.m_PDFPermit = value; }
		}

		/// <summary>
		/// Hex string. MakeKey fills it when empty, and the RC4 and AES-128 key derivation hashes
		/// its bytes, so the value read back here is the one the key depends on.
		/// </summary>
		public string FileID
		{
			get { return this.m_FileID; }
			set { this.m_FileID = value; }
		}

		/// <summary>
		/// Its low three bytes go into every per-object key for RC4 and AES-128. Set it before each
		/// Encrypt call, because an old value silently yields a key for the wrong object.
		/// </summary>
		public int ObjectID
		{
			get { return this.m_ObjectID; }
			set { this.m_ObjectID = value; }
		}

		/// <summary>
		/// True only after MakeKey or MakeKeyByRev6 has produced a key. Encrypt and WriteDictionary
		/// test it to decide whether to build one.
		/// </summary>
		public bool IsEncrypt
		{
			get { return this.m_IsEncrypt; }
		}

		public bool EncryptMetadata
		{
			get { return this.m_EncryptMetadata; }
			set { this.m_EncryptMetadata = value; }
		}

		/// <summary>
		/// 文字列を暗号する
		/// </summary>
		public string Encrypt(string data)
		{
			byte[] writeData;

			// An empty string returns null rather than an empty result. Other text becomes
			// UTF-16BE, and the byte overload then puts FE FF in front of it.
			if (data != "")
			{
				writeData = Encoding.BigEndianUnicode.GetBytes(data);
			}
			else
			{
				return null;
			}

			byte[] encryptedData = Encrypt(writeData, true);
			// ISO-8859-1 maps each byte 0 to 255 to the char with the same code, so the encrypted
			// and escaped bytes survive unchanged in the returned string.
			return (encryptedData == null) ? null : Encoding.GetEncoding("iso-8859-1").GetString(encryptedData);
		}

		/// <summary>
		/// データを暗号化する
		/// </summary>
		public byte[] Encrypt(byte[] data)
		{
			// The unicode flag defaults to true, so a BOM is put in front of raw byte input as
			// well.
			return Encrypt(data, true, false);
		}

		/// <summary>
		/// データを暗号化する
		/// </summary>
		public byte[] Encrypt(byte[] data, bool unicodeFlg)
		{
			return Encrypt(data, unicodeFlg, false);
		}

		/// <summary>
		/// データを暗号化する
		/// </summary>
		/// <param name="data">暗号化するデータ</param>
		/// <param name="unicodeFlg">unicodeデータかどうか</param>
		/// <param name="streamFlg">ストリームデータかどうか</param>
		public byte[] Encrypt(byte[] data, bool unicodeFlg, bool streamFlg)
		{
			List<byte> encryptBase;
			byte[] ObjectIDBytes;
			byte[] encryptKey;
			byte[] sendBytes;
			byte[] encryptedData;

			// The AES-256 branch comes before the empty check, so empty data there is still
			// encrypted into an IV plus one padding block.
			if(m_PDFEncryptionType == EncryptionType.Acrobat10_AES_256) {
				return EncryptByVer6(data, unicodeFlg, streamFlg);
			}

			// RC4 maps empty input to empty output and skips the BOM. AES-128 goes on, because CBC
			// with PKCS7 still gives a 16-byte IV and a 16-byte padding block.
			if (data.Length == 0 && m_PDFEncryptionType != EncryptionType.Acrobat7_AES_128)
			{
				return new byte[0];
			}

			// Builds the key lazily on first use. A null result means there was no password or the
			// type is NoPassword.
			if (m_IsEncrypt == false)
			{
				if (MakeKey() == false)
				{
					return null;
				}
			}

			// The per-object key input is the file key, the low three bytes of the object number
			// and two zero generation bytes. BitConverter gives machine order, so on a
			// little-endian machine object 300 (0x12C) adds 2C 01 00 00 00.
			encryptBase = new List<byte>(m_encryptKey);

			ObjectIDBytes = BitConverter.GetBytes(m_ObjectID);
			encryptBase.Add(ObjectIDBytes[0]);
			encryptBase.Add(ObjectIDBytes[1]);
			encryptBase.Add(ObjectIDBytes[2]);
			encryptBase.Add(0);
			encryptBase.Add(0);

			if (this.m_PDFEncryptionType == EncryptionType.Acrobat7_AES_128)
			{
				// Only AES-128 appends this four-byte salt before hashing.
				encryptBase.AddRange(aes128SALT);
			}

			// The MD5 digest is cut to 16 bytes for 128-bit keys, else to 10. For example, a
			// 40-bit key is 5 bytes plus 5 added bytes, which gives 10.
			encryptKey = GetMD5Key(encryptBase.ToArray(), this.m_PasswordLength == 16 ? 16 : 10);
			sendBytes = null;

			// Callers pass UTF-16BE without a BOM. The FE FF marker is added here, before
			// encryption, so it is encrypted too.
			if (unicodeFlg == true)
			{
				sendBytes = new byte[data.Length + 2];
				sendBytes[0] = 0xFE;
				sendBytes[1] = 0xFF;
				data.CopyTo(sendBytes, 2);
			}
			else
			{
				sendBytes = new byte[data.Length];
				data.CopyTo(sendBytes, 0);
			}

			encryptedData = null;
			// AES-128 output is a random IV followed by PKCS7-padded ciphertext. RC4 output is the
			// same length as the input.
			if(this.m_PDFEncryptionType == EncryptionType.Acrobat7_AES_128) {
				encryptedData = this.EncryptMethodByAESCBC(encryptKey, sendBytes);
			} else {
				encryptedData = EncryptMethod(encryptKey, sendBytes);
			}

			// Stream bytes are returned raw. String bytes are escaped so they can sit inside a PDF
			// literal string.
			if (streamFlg == true)
			{
				return encryptedData;
			}
			else
			{
				return GetByteWithEscCode(encryptedData);
			}
		}

		private byte[] EncryptByVer6(byte[] data, bool unicodeFlg, bool streamFlg)
		{
			byte[] sendBytes;
			byte[] encryptedData;

			// The AES-256 key is built lazily too. There is no per-object key here, so m_ObjectID
			// plays no part.
			if (m_IsEncrypt == false)
			{
				if (MakeKeyByRev6() == false)
				{
					return null;
				}
			}

			sendBytes = null;

			if (unicodeFlg == true)
			{
				sendBytes = new byte[data.Length + 2];
				sendBytes[0] = 0xFE;
				sendBytes[1] = 0xFF;
				data.CopyTo(sendBytes, 2);
			}
			else
			{
				sendBytes = new byte[data.Length];
				data.CopyTo(sendBytes, 0);
			}

			encryptedData = null;
			// Every object is encrypted with the same 32-byte random file key, each time under a
			// fresh IV.
			encryptedData = this.EncryptMethodByAESCBC(this.m_encryptKey, sendBytes);

			if (streamFlg == true)
			{
				return encryptedData;
			}
			else
			{
				return GetByteWithEscCode(encryptedData);
			}
		}

		public bool MakeKey()
		{
			// The flag is reset first, so every early return below leaves m_IsEncrypt false and
			// reports failure.
			m_IsEncrypt = false;
			if (m_PDFEncryptionType == EncryptionType.NoPassword)
			{
				// パスワードなしの場合
				return m_IsEncrypt;
			}
			if (m_PDFEncryptionType == EncryptionType.Acrobat10_AES_256)
			{
				return MakeKeyByRev6();
			}
			//オーナー、ユーザーパスワードがない場合
			if (string.IsNullOrEmpty(m_OwnerPassword) && string.IsNullOrEmpty(m_UserPassword))
			{
				return m_IsEncrypt;
			}

			byte[] ownerKey;
			// An empty owner password falls back to the user password. Both are padded to 32
			// bytes.
			if (!string.IsNullOrEmpty(m_OwnerPassword))
			{
				ownerKey = GetPDFPasswordBytes(m_OwnerPassword);
			}
			else
			{
				ownerKey = GetPDFPasswordBytes(this.m_UserPassword);
			}

			byte[] userKey;
			// An empty user password becomes the 32-byte padding alone.
			if (!string.IsNullOrEmpty(m_UserPassword))
			{
				userKey = GetPDFPasswordBytes(m_UserPassword);
			}
			else
			{
				userKey = GetPDFPasswordBytes("");
			}

			// ファイルIDが未入力の場合、ファイルIDを作成する
			if (string.IsNullOrEmpty(m_FileID))
			{
				m_FileID = ComputeFileID("");
			}

			// ComputeFileID yields 32 hex chars, which become 16 bytes here.
			byte[] fileIDByte = HextoBytes(m_FileID);

			int passLen = 5;
			int encLevel = 2;
			int version = 2;
			// Maps the type to the key length in bytes, R and V. The defaults match the 40-bit
			// case (5, 2, 2), which also covers any unlisted type.
			switch (m_PDFEncryptionType)
			{
				case EncryptionType.Acrobat3_RC4_40:
					passLen = 5;
					encLevel = 2;
					version = 2;
					break;
				case EncryptionType.Acrobat5_RC4_128:
					passLen = 16;
					encLevel = 3;
					version = 2;
					break;
				case EncryptionType.Acrobat6_RC4_128:
				case EncryptionType.Acrobat7_AES_128:
					passLen = 16;
					encLevel = 4;
					version = 4;
					break;
			}

			// P starts with every bit set and then loses bits 0 and 1.
			uint p = uint.MaxValue;
			bool encryptMetadata = this.m_EncryptMetadata || (encLevel == 4);
			p &= 0xFFFFFFFC;

			// Rights are removed only when an owner password is set. With only a user password,
			// every permission bit stays set.
			if (!string.IsNullOrEmpty(m_OwnerPassword))
			{
				if ((m_PDFPermit & Permit.Print) != Permit.Print)
				{
					p &= 0xFFFFFFFB;
				}
				if ((m_PDFPermit & Permit.Change) != Permit.Change)
				{
					p &= 0xFFFFFFF7;
				}
				if ((m_PDFPermit & Permit.Copy) != Permit.Copy)
				{
					p &= 0xFFFFFFEF;
				}
				if ((m_PDFPermit & Permit.Comment) != Permit.Comment)
				{
					p &= 0xFFFFFFDF;
				}

				switch(encLevel) {
				// Revision 2 has no high-quality print bit, so the PrintHigh flag turns on the
				// ordinary Print bit (0x04).
				case 2:
					if ((m_PDFPermit & Permit.PrintHigh) == Permit.PrintHigh)
					{
						p |= 0x04;
					}
					break;
				case 3:
				case 4:
					// Revisions 3 and 4 clear bit 11 when PrintHigh is missing. When it is present
					// they force the Print bit on as well.
					if ((m_PDFPermit & Permit.PrintHigh) != Permit.PrintHigh)
					{
						p &= 0xFFFFF7FF;
					}
					else
					{
						p |= 0x04;
					}
					if ((m_PDFPermit & Permit.FormField) != Permit.FormField)
					{
						p &= 0xFFFFFEFF;
					}
					if ((m_PDFPermit & Permit.ContentAccess) != Permit.ContentAccess)
					{
						p &= 0xFFFFFDFF;
					}
					if ((m_PDFPermit & Permit.DocumentAssembly) != Permit.DocumentAssembly)
					{
						p &= 0xFFFFFBFF;
					}

					if (encLevel == 4)
					{
						encryptMetadata = true;
					}
					break;
				}
			}

			// ENCRYPT_KEYの作成
			byte[] encryptKey = GetMD5Key(ownerKey, passLen);
			// The owner key is the MD5 of the padded owner password, cut to passLen bytes.
			// Revision 3 and later then rehash it 50 more times, which always leaves 16 bytes.
			if (encLevel >= 3)
			{
				encryptKey = Adobe_magic_loop_50(encryptKey);
			}

			// ユーザーのパスワードを暗号
			byte[] OValue = EncryptMethod(encryptKey, userKey);
			// O is the RC4 of the padded user password under the owner key. Revision 3 and later
			// add 19 more RC4 passes with the key bytes XORed with the pass number.
			if (encLevel >= 3)
			{
				OValue = Adobe_magic_loop_19(OValue, encryptKey);
			}

			// The file-key input is the padded user password, O, the four bytes of P in machine
			// order and the file ID bytes, optionally followed by FF FF FF FF.
			List<byte> UValueByte = new List<byte>();
			UValueByte.AddRange(userKey);
			UValueByte.AddRange(OValue);

			// 特権フラグを格納
			byte[] PValue = BitConverter.GetBytes(p);
			UValueByte.AddRange(PValue);
			UValueByte.AddRange(fileIDByte);

			if (encLevel >= 4 && encryptMetadata == false)
			{
				UValueByte.AddRange(new byte[] { 0xff, 0xff, 0xff, 0xff });
			}

			// ENCRYPT_KEYの作成
			encryptKey = GetMD5Key(UValueByte.ToArray(), passLen);
			// The file key is the MD5 of that buffer, cut to passLen bytes and rehashed 50 times
			// from revision 3. Its value is stored below and reused for every object.
			if (encLevel >= 3)
			{
				encryptKey = Adobe_magic_loop_50(encryptKey);
			}

			if (encLevel >= 3)
			{
				// From revision 3, U is the MD5 of the padding plus the file ID, run through RC4
				// and the 19-pass loop under the file key. That gives 16 bytes, which are then
				// filled up to 32 from the padding table.
				List<byte> UValueBase = new List<byte>();
				UValueBase.AddRange(GetPDFPasswordBytes(""));
				UValueBase.AddRange(fileIDByte);

				byte[] md5Key = GetMD5Key(UValueBase.ToArray(), 16);

				byte[] UValue = EncryptMethod(encryptKey, md5Key);
				UValue = Adobe_magic_loop_19(UValue, encryptKey);

				byte[] ulValue = GetPDFPasswordBytes(UValue);

				this.m_ParamO = OValue;
				this.m_ParamU = ulValue;
			}
			else
			{
				// Under revision 2, U is simply the padding table encrypted with the file key.
				byte[] UValue = EncryptMethod(encryptKey, GetPDFPasswordBytes(""));
				this.m_ParamO = OValue;
				this.m_ParamU = UValue;
			}

			// P is reinterpreted as a signed value. For example, a revision 3 owner-protected file
			// allowing only Print and Copy has p = 0xFFFFF0D4, which is stored as -3884.
			this.m_ParamP = unchecked((Int32)p);
			this.m_ParamR = encLevel;
			this.m_ParamV = version;
			this.m_PasswordLength = passLen;
			this.m_encryptKey = encryptKey;

			if (this.m_encryptKey.Length != 0)
			{
				this.m_IsEncrypt = true;
			}

			return m_IsEncrypt;
		}

		private bool MakeKeyByRev6()
		{
			this.m_IsEncrypt = false;

			// Both passwords are normalized before UTF-8 encoding, so equivalent Unicode spellings
			// give the same bytes.
			string ownerPassword = NormalizePassword(this.m_OwnerPassword);
			string userPassword = NormalizePassword(this.m_UserPassword);

			//オーナー、ユーザーパスワードがない場合
			if (string.IsNullOrEmpty(ownerPassword) && string.IsNullOrEmpty(userPassword))
			{
				return m_IsEncrypt;
			}

			// As in MakeKey, an empty owner password falls back to the user password.
			if (string.IsNullOrEmpty(ownerPassword))
			{
				ownerPassword = userPassword;
			}

			// ファイルIDが未入力の場合、ファイルIDを作成する
			if (string.IsNullOrEmpty(m_FileID))
			{
				// The AES-256 values below do not read the file ID. It is only filled here when
				// empty.
				m_FileID = ComputeFileID("");
			}

			uint p = uint.MaxValue;
			p &= 0xFFFFFFFC;

			// Tests the raw owner field, not the normalized one. The bits cleared follow the same
			// rules as revision 3 and 4 in MakeKey.
			if (!string.IsNullOrEmpty(m_OwnerPassword))
			{
				if ((m_PDFPermit & Permit.Print) != Permit.Print)
				{
					p &= 0xFFFFFFFB;
				}
				if ((m_PDFPermit & Permit.Change) != Permit.Change)
				{
					p &= 0xFFFFFFF7;
				}
				if ((m_PDFPermit & Permit.Copy) != Permit.Copy)
				{
					p &= 0xFFFFFFEF;
				}
				if ((m_PDFPermit & Permit.Comment) != Permit.Comment)
				{
					p &= 0xFFFFFFDF;
				}
				if ((m_PDFPermit & Permit.PrintHigh) != Permit.PrintHigh)
				{
					p &= 0xFFFFF7FF;
				}
				else
				{
					p |= 0x04;
				}
				if ((m_PDFPermit & Permit.FormField) != Permit.FormField)
				{
					p &= 0xFFFFFEFF;
				}
				if ((m_PDFPermit & Permit.ContentAccess) != Permit.ContentAccess)
				{
					p &= 0xFFFFFDFF;
				}
				if ((m_PDFPermit & Permit.DocumentAssembly) != Permit.DocumentAssembly)
				{
					p &= 0xFFFFFBFF;
				}
			}

			// The file key is 32 random bytes, not derived from the passwords. The passwords only
			// wrap it, in UE and OE.
			this.m_encryptKey = new byte[32];
			RandomNextBytes(this.m_encryptKey);

			var utf8UserPassword = Encoding.UTF8.GetBytes(userPassword);
			// The UTF-8 password is cut to at most 127 bytes before any hashing.
			var trunUserPassword = TruncateBytes(utf8UserPassword, 127);
			var userValidationSalt = new byte[8];
			RandomNextBytes(userValidationSalt);
			var userKeySalt = new byte[8];
			RandomNextBytes(userKeySalt);

			// Compute U
			var userPasswordValidationHash = ComputeHashRev6(JointBinary(trunUserPassword, userValidationSalt), trunUserPassword, null);
			// U is 48 bytes: a 32-byte hash, then the 8-byte validation salt, then the 8-byte key
			// salt.
			this.m_ParamU = JointBinary(userPasswordValidationHash, userValidationSalt, userKeySalt);

			// Compute UE
			var userPasswordKeyInterHash = ComputeHashRev6(JointBinary(trunUserPassword, userKeySalt), trunUserPassword, null);
			// UE is the file key encrypted by AES-256-CBC under the hash of the password plus the
			// key salt, with a zero IV and no padding, so 32 bytes go in and 32 come out.
			this.m_ParamUE = EncryptMethodByAESNoPadding(userPasswordKeyInterHash, this.m_encryptKey, new byte[16]);

			var utf8OwnerPassword = Encoding.UTF8.GetBytes(ownerPassword);
			var trunOwnerPassword = TruncateBytes(utf8OwnerPassword, 127);
			var ownerValidationSalt = new byte[8];
			RandomNextBytes(ownerValidationSalt);
			var ownerKeySalt = new byte[8];
			RandomNextBytes(ownerKeySalt);

			// Compute O
			var ownerPasswordValidationHash = ComputeHashRev6(JointBinary(trunOwnerPassword, ownerValidationSalt, this.m_ParamU), trunOwnerPassword, this.m_ParamU);
			// The O hashes also take all 48 bytes of U, so O and OE must be computed after U.
			this.m_ParamO = JointBinary(ownerPasswordValidationHash, ownerValidationSalt, ownerKeySalt);

			// Compute OE
			var ownerPasswordKeyInterHash = ComputeHashRev6(JointBinary(trunOwnerPassword, ownerKeySalt, this.m_ParamU), trunOwnerPassword, this.m_ParamU);
			this.m_ParamOE = EncryptMethodByAESNoPadding(ownerPasswordKeyInterHash, this.m_encryptKey, new byte[16]);

			// Compute Perms
			var extendPermission = new byte[16];
			// Perms is one 16-byte block. It holds P in machine order, FF FF FF FF, the four
			// letters below and four random bytes, encrypted under the file key with a zero IV.
			RandomNextBytes(extendPermission);
			Array.Copy(BitConverter.GetBytes(p), 0, extendPermission, 0, 4);
			Array.Copy(BitConverter.GetBytes((Int32)(-1)), 0, extendPermission, 4, 4);
			extendPermission[8] = (byte)'T';
			extendPermission[9] = (byte)'a';
			extendPermission[10] = (byte)'d';
			extendPermission[11] = (byte)'b';
			this.m_ParamPerms = EncryptMethodByAESNoPadding(this.m_encryptKey, extendPermission, new byte[16]);

			this.m_ParamP = unchecked((Int32)p);
			this.m_ParamR = 6;
			this.m_ParamV = 5;
			this.m_PasswordLength = 32;
			this.m_IsEncrypt = true;

			return m_IsEncrypt;
		}

		/// <summary>
		/// Concatenates the arrays in order and skips nulls. For example, lengths 32, 8 and 8 give
		/// 48 bytes, and all-null input gives an empty array.
		/// </summary>
		private static byte[] JointBinary(params byte[][] arrays)
		{
			var totalSize = 0;
			foreach(var array in arrays) {
				if(array != null) {
					totalSize += array.Length;
				}
			}

			var retValue = new byte[totalSize];
			var current = 0;
			foreach(var array in arrays) {
				if(array != null && array.Length > 0) {
					Array.Copy(array, 0, retValue, current, array.Length);
					current += array.Length;
				}
			}
			return retValue;
		}

		/// <summary>
		/// Null input returns null. A size of zero or less keeps every byte, and a size above the
		/// length is clamped, so 200 bytes with size 127 give 127 and 50 bytes give 50.
		/// </summary>
		private static byte[] TruncateBytes(byte[] byteArray, int byteSize)
		{
			if (byteArray == null)
			{
				return null;
			}
			if (byteSize <= 0)
			{
				byteSize = byteArray.Length;
			}
			if (byteArray.Length < byteSize)
			{
				byteSize = byteArray.Length;
			}

			byte[] readBytes = new byte[byteSize];
			Array.Copy(byteArray, 0, readBytes, 0, byteSize);

			return readBytes;
		}

		/// <summary>
		/// PDF Rev.6用のハッシュ生成メソッド
		/// </summary>
		private static byte[] ComputeHashRev6(byte[] input, byte[] password, byte[] userKey)
		{
			// Starts from SHA-256 of the input, so currentHash always has at least 32 bytes for
			// the key and IV taken below.
			var currentHash = SHA256.Create().ComputeHash(input);

			byte[] finalBlock = null;
			// Runs at least 64 rounds, then goes on while the last byte of the latest block
			// exceeds i minus 32. For example, a byte of 40 at i = 64 forces another round, while
			// 37 at i = 70 stops. finalBlock is only read once i reaches 64.
			for (int i = 0; i < 64 || (finalBlock[finalBlock.Length - 1] & 0xFF) > (i - 32); i++)
			{
				byte[] bufferBlock;
				// Holds 64 copies of the password, the hash and, when a U value is given, its
				// first 48 bytes. The length is a multiple of 64, which the unpadded AES below
				// needs; a 10-byte password, 32-byte hash and U give 5760 bytes.
				if (userKey != null && userKey.Length >= 48)
				{
					bufferBlock = new byte[64 * (password.Length + currentHash.Length + 48)];
				}
				else
				{
					bufferBlock = new byte[64 * (password.Length + currentHash.Length)];
				}

				int offset = 0;
				for (int count = 0; count < 64; count++)
				{
					Array.Copy(password, 0, bufferBlock, offset, password.Length);
					offset += password.Length;

					Array.Copy(currentHash, 0, bufferBlock, offset, currentHash.Length);
					offset += currentHash.Length;

					if (userKey != null && userKey.Length >= 48)
					{
						Array.Copy(userKey, 0, bufferBlock, offset, 48);
						offset += 48;
					}
				}

				var key = new byte[16];
				var iv = new byte[16];
				// The first 16 hash bytes are the AES-128 key and the next 16 are the IV.
				Array.Copy(currentHash, 0, key, 0, 16);
				Array.Copy(currentHash, 16, iv, 0, 16);

				finalBlock = EncryptMethodByAESNoPadding(key, bufferBlock, iv);

				var seedValue = new byte[16];
				Array.Copy(finalBlock, 0, seedValue, 0, 16);
				// Takes the first 16 bytes as a big-endian number mod 3, reduced at each step so
				// it never overflows. Because 256 mod 3 is 1, this equals the byte sum mod 3; for
				// example, a sum of 5 selects SHA-512.
				int hashValue = 0;
				foreach (var s in seedValue)
				{
					var num = (s & 0xFF);
					hashValue = (hashValue << 8) + num;
					hashValue = hashValue % 3;
				}
				switch (hashValue)
				{
					case 0:
						currentHash = SHA256.Create().ComputeHash(finalBlock);
						break;
					case 1:
						currentHash = SHA384.Create().ComputeHash(finalBlock);
						break;
					case 2:
						currentHash = SHA512.Create().ComputeHash(finalBlock);
						break;
				}
			}

			// SHA-384 and SHA-512 results are cut to 32 bytes, so the output is always 32 bytes.
			if (currentHash.Length > 32)
			{
				var reslut = new byte[32];
				Array.Copy(currentHash, 0, reslut, 0, 32);
				return reslut;
			}
			else
			{
				return currentHash;
			}
		}

		private byte[] EncryptMethodByAESCBC(byte[] key, byte[] data)
		{
			byte[] encBytes = null;

			using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
			{
				// A fresh random IV is written first, so the output is the IV plus the ciphertext.
				// For example, 4 bytes give 16 + 16 = 32 bytes, and 16 bytes give 16 + 32 = 48.
				byte[] ivv = this.CreateIV();
				memStream.Write(ivv, 0, ivv.Length);

				// The key size follows the key length, so a 16-byte per-object key gives AES-128
				// and the 32-byte file key gives AES-256.
				var aes = new System.Security.Cryptography.AesManaged
				{
					Mode = CipherMode.CBC,
					Padding = PaddingMode.PKCS7,
					BlockSize = 128,
					KeySize = key.Length * 8
				};

				var enc = aes.CreateEncryptor(key, ivv);
				using (CryptoStream cs = new CryptoStream(memStream, enc, CryptoStreamMode.Write))
				{
					if (data.Length > 0)
					{
						cs.Write(data, 0, data.Length);
					}

					// Writes the final PKCS7 block. MemoryStream.ToArray still works after the
					// CryptoStream has closed the stream.
					cs.FlushFinalBlock();
				}
				encBytes = memStream.ToArray();
				enc.Dispose();
			}

			return encBytes;
		}

		/// <summary>
		/// There is no padding, so data must be a multiple of 16 bytes. Every caller passes 16, 32
		/// or 64 times some length.
		/// </summary>
		private static byte[] EncryptMethodByAESNoPadding(byte[] key, byte[] data, byte[] iv)
		{
			byte[] encBytes = null;

			using (System.IO.MemoryStream memStream = new System.IO.MemoryStream())
			{
				var aes = new System.Security.Cryptography.AesManaged
				{
					Mode = CipherMode.CBC,
					Padding = PaddingMode.None,
					BlockSize = 128,
					KeySize = key.Length * 8
				};

				var enc = aes.CreateEncryptor(key, iv);
				using (CryptoStream cs = new CryptoStream(memStream, enc, CryptoStreamMode.Write))
				{
					if (data.Length > 0)
					{
						cs.Write(data, 0, data.Length);
					}

					cs.FlushFinalBlock();
				}
				encBytes = memStream.ToArray();
				enc.Dispose();
			}

			return encBytes;
		}

		private byte[] CreateIV()
		{
			byte[] ivv = new byte[16];
			RandomNextBytes(ivv);
			return ivv;
		}

		/// <summary>
		/// Hashes the Unix seconds, the milliseconds times 1000 (each as 8 bytes) and the UTF-16LE
		/// file name with MD5. It returns 32 uppercase hex chars, which vary with the clock.
		/// </summary>
		public string ComputeFileID(string fileName)
		{
			byte[] secondBytes;
			byte[] microsecondBytes;
			DateTime ymdate = DateTime.Now;

			long second = GetUnixTime(ymdate);  // 1970年1月1日からの秒数を取得
			long microsecond = (ymdate.Millisecond * 1000);     // オフセットは省く

			secondBytes = BitConverter.GetBytes(second);
			microsecondBytes = BitConverter.GetBytes(microsecond);

			byte[] filenameBytes = Encoding.Unicode.GetBytes(fileName);

			byte[] sourceData = new byte[secondBytes.Length + microsecondBytes.Length + filenameBytes.Length];
			int pos = 0;
			secondBytes.CopyTo(sourceData, 0);
			pos += secondBytes.Length;
			microsecondBytes.CopyTo(sourceData, pos);
			pos += (microsecondBytes.Length);
			filenameBytes.CopyTo(sourceData, pos);
			pos += (filenameBytes.Length);

			return GetByteToHexString(GetMD5Key(sourceData, 16));
		}

		public void SetDictionary()
		{
			// Starts a fresh dictionary on each call. It builds the key only when O is still
			// empty.
			Dictionary = new DictionaryObject();
			if (m_ParamO == null || m_ParamO.Length == 0)
			{
				if (MakeKey() == false)
				{
					return;
				}
			}

			Dictionary["O"] = "<" + GetByteToHexString(m_ParamO) + ">";
			Dictionary["P"] = m_ParamP;
			Dictionary["R"] = m_ParamR;
			Dictionary["U"] = "<" + GetByteToHexString(m_ParamU) + ">";
			Dictionary["V"] = m_ParamV;

			// For V 2 and 3, Length is 40 bits at revision 2 and 128 otherwise. For V 4 and 5, a
			// StdCF crypt filter is added whose Length is in bytes, while the outer Length is in
			// bits, so 16 becomes 128 and 32 becomes 256.
			switch (m_ParamV)
			{
				case 2:
				case 3:
					Dictionary["Filter"] = "/Standard";
					int length = 128;
					if (m_ParamR == 2)
					{
						length = 40;
					}
					Dictionary["Length"] = length;
					break;
				case 4:
				case 5:
					DictionaryObject stdCF = new DictionaryObject();
					// V 5 uses AESV3. V 4 uses AESV2 for the AES-128 type and V2, the RC4 filter,
					// for the other revision 4 type.
					stdCF["CFM"] = (m_ParamV == 5) ? "/AESV3" : ((m_PDFEncryptionType == EncryptionType.Acrobat7_AES_128) ? "/AESV2" : "/V2");
					stdCF["Type"] = "/CryptFilter";
					stdCF["Length"] = m_PasswordLength;
					stdCF["AuthEvent"] = "/DocOpen";
					DictionaryObject cf = new DictionaryObject();
					cf["StdCF"] = stdCF;
					Dictionary["CF"] = cf;
					if (m_ParamV == 5)
					{
						Dictionary["OE"] = "<" + GetByteToHexString(m_ParamOE) + ">";
						Dictionary["UE"] = "<" + GetByteToHexString(m_ParamUE) + ">";
						Dictionary["Perms"] = "<" + GetByteToHexString(m_ParamPerms) + ">";
					}
					Dictionary["StmF"] = "/StdCF";
					Dictionary["StrF"] = "/StdCF";
					Dictionary["Filter"] = "/Standard";
					Dictionary["Length"] = m_PasswordLength * 8;
					Dictionary["EncryptMetadata"] = "true";
					break;
			}
		}
		
		/// <summary>
		/// Writes the same parameters straight to the stream as an indirect object with generation
		/// 0, building the key first if needed.
		/// </summary>
		public void WriteDictionary(Stream strm)
		{
			byte[] data;

			if (m_IsEncrypt == false)
			{
				if (!MakeKey())
				{
					return;
				}
			}

			data = Encoding.ASCII.GetBytes(m_Number.ToString() + " 0 obj\r\n" + "<<\r\n");
			strm.Write(data, 0, data.Length);

			data = Encoding.ASCII.GetBytes("/O <");
			strm.Write(data, 0, data.Length);

			// Each hex string is exactly twice the byte count long, which is the write length
			// passed here.
			strm.Write(Encoding.ASCII.GetBytes(GetByteToHexString(m_ParamO)), 0, m_ParamO.Length * 2);
			data = Encoding.ASCII.GetBytes(">\r\n");
			strm.Write(data, 0, data.Length);

			data = Encoding.ASCII.GetBytes("/P " + m_ParamP.ToString() + "\r\n");
			strm.Write(data, 0, data.Length);

			data = Encoding.ASCII.GetBytes("/R " + m_ParamR.ToString() + "\r\n");
			strm.Write(data, 0, data.Length);

			data = Encoding.ASCII.GetBytes("/U <");
			strm.Write(data, 0, data.Length);

			strm.Write(Encoding.ASCII.GetBytes(GetByteToHexString(m_ParamU)), 0, m_ParamU.Length * 2);
			data = Encoding.ASCII.GetBytes(">\r\n");
			strm.Write(data, 0, data.Length);

			data = Encoding.ASCII.GetBytes("/V " + m_ParamV.ToString() + "\r\n");
			strm.Write(data, 0, data.Length);

			switch (m_ParamV)
			{
				case 2:
				case 3:
					data = Encoding.ASCII.GetBytes("/Filter /Standard\r\n");
					strm.Write(data, 0, data.Length);

					int length = 128;
					if (m_ParamR == 2)
					{
						length = 40;
					}

					data = Encoding.ASCII.GetBytes("/Length " + length.ToString() + "\r\n");
					strm.Write(data, 0, data.Length);

					break;
				case 4:
					// The revision 4 filter Length is written in bytes (16), while the outer
					// Length is 128 bits.
					if (m_PDFEncryptionType == EncryptionType.Acrobat7_AES_128)
					{
						data = Encoding.ASCII.GetBytes("/CF <<\n"
						+ "/StdCF <<\n"
						+ "/CFM /AESV2\n"
						+ "/Type /CryptFilter\n"
						+ "/Length 16\n");
					}
					else
					{
						data = Encoding.ASCII.GetBytes("/CF <<\r\n"
						+"/StdCF <<\r\n"
						+"/CFM /V2\r\n"
						+"/Type /CryptFilter\r\n"
						+"/Length 16\r\n");
					}
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/AuthEvent /DocOpen\r\n"
						+ ">>\r\n"
						+ ">>\r\n"
						+ "/StmF /StdCF\r\n"
						+ "/StrF /StdCF\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/Filter /Standard\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/Length 128\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/EncryptMetadata true\r\n");
					strm.Write(data, 0, data.Length);

					break;
				// V 5 adds OE, UE and Perms, with a filter Length of 32 bytes and an outer Length
				// of 256 bits.
				case 5:
					data = Encoding.ASCII.GetBytes("/CF <<\r\n"
						+"/StdCF <<\r\n"
						+"/CFM /AESV3\r\n"
						+"/Type /CryptFilter\r\n"
						+"/Length 32\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/AuthEvent /DocOpen\r\n"
						+ ">>\r\n"
						+ ">>\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/OE <");
					strm.Write(data, 0, data.Length);

					strm.Write(Encoding.ASCII.GetBytes(GetByteToHexString(m_ParamOE)), 0, m_ParamOE.Length * 2);
					data = Encoding.ASCII.GetBytes(">\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/UE <");
					strm.Write(data, 0, data.Length);

					strm.Write(Encoding.ASCII.GetBytes(GetByteToHexString(m_ParamUE)), 0, m_ParamUE.Length * 2);
					data = Encoding.ASCII.GetBytes(">\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/StmF /StdCF\r\n"
						+ "/StrF /StdCF\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/Perms <");
					strm.Write(data, 0, data.Length);

					strm.Write(Encoding.ASCII.GetBytes(GetByteToHexString(m_ParamPerms)), 0, m_ParamPerms.Length * 2);
					data = Encoding.ASCII.GetBytes(">\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/Filter /Standard\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/Length 256\r\n");
					strm.Write(data, 0, data.Length);

					data = Encoding.ASCII.GetBytes("/EncryptMetadata true\r\n");
					strm.Write(data, 0, data.Length);

					break;
			}

			data = Encoding.ASCII.GetBytes(">>\r\nendobj\r\n");
			strm.Write(data, 0, data.Length);
		}

		private long GetUnixTime(DateTime baseTime)
		{
			//現在の時間をUniversal Time型に変換する
			DateTime tUniversalTime = baseTime.ToUniversalTime();

			//Unix時間を作る
			DateTime dUnixOrigTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);

			//差を求める
			TimeSpan tSpan = tUniversalTime - dUnixOrigTime;

			// Converts to UTC, subtracts the 1970 epoch and truncates the fractional seconds.
			return (long)tSpan.TotalSeconds;
		}

		private static byte[] Adobe_magic_loop_50(byte[] digest)
		{
			// The first MD5 round already yields 16 bytes, so the result is always 16 bytes
			// whatever the input length.
			for (int i = 0; i < 50; i++)
			{
				digest = GetMD5Key(digest, 16);
			}
			return digest;
		}

		private static byte[] Adobe_magic_loop_19(byte[] data, byte[] key)
		{
			byte[] newKey = new byte[16];
			int i;
			int j;
			int keyLen = key.Length;

			// Pass i uses every key byte XORed with i, for i from 1 to 19. For example, key byte
			// 0x3A becomes 0x3B in pass 1 and 0x28 in pass 18.
			for (i = 1; i <= 19; i++)
			{
				for (j = 0; j < keyLen; j++)
				{
					newKey[j] = (byte)(key[j] ^ (byte)i);
				}
				data = EncryptMethod(newKey, data);
			}
			return data;
		}

		/// <summary>
		/// RC4: the first loop builds the permutation from the key, the second XORs the keystream
		/// into a copy of the data. The same call both encrypts and decrypts, the output length
		/// equals the input length, and pwd must not be empty because its index is i % pwdLen.
		/// </summary>
		public static byte[] EncryptMethod(byte[] pwd, byte[] data)
		{
			//暗号化パスワードを先頭に展開する
			int i;
			int x;
			int y;
			int z;

			int dataLen = data.Length;
			int pwdLen = pwd.Length;
			byte keyByte;

			int[] cryptPwd = new int[256];
			byte[] encodeData = new byte[dataLen];

			for (i = 0; i < 256; i++)
			{
				cryptPwd[i] = i;
			}
			y = 0;

			for (i = 0; i < 256; i++)
			{
				y = (y + cryptPwd[i] + pwd[i % (pwdLen)]) % 256;
				z = cryptPwd[i];
				cryptPwd[i] = cryptPwd[y];
				cryptPwd[y] = z;
			}
			y = 0;
			z = 0;

			for (i = 0; i < dataLen; i++)
			{

				y = ((y + 1) % 256);
				z = ((z + cryptPwd[y]) % 256);
				x = cryptPwd[y];
				cryptPwd[y] = cryptPwd[z];
				cryptPwd[z] = x;
				keyByte = (byte)cryptPwd[(cryptPwd[y] + cryptPwd[z]) % 256];
				encodeData[i] = (byte)(data[i] ^ keyByte);
			}
			return encodeData;
		}

		/// <summary>
		/// PDFのデータのエスケープ処理を行う
		/// </summary>
		private static byte[] GetByteWithEscCode(byte[] value)
		{
			// Backslash-escapes backspace, tab, LF, CR, both parentheses and backslash, as PDF
			// literal strings require. For example, 0x0A becomes 5C 6E and 0x28 becomes 5C 28, so
			// the output can be up to twice the input.
			List<byte> retVal = new List<byte>();
			for (int i = 0; i < value.Length; i++)
			{
				switch (value[i])
				{
					case (byte)0x08:
						retVal.Add((byte)(0x5c));
						retVal.Add((byte)(0x62));
						break;
					case (byte)0x09:
						retVal.Add((byte)(0x5c));
						retVal.Add((byte)(0x74));
						break;
					case (byte)0x0a:
						retVal.Add((byte)(0x5c));
						retVal.Add((byte)(0x6e));
						break;
					case (byte)0x0d:
						retVal.Add((byte)(0x5c));
						retVal.Add((byte)(0x72));
						break;
					case (byte)0x28:
						retVal.Add((byte)(0x5c));
						retVal.Add((byte)(0x28));
						break;
					case (byte)0x29:
						retVal.Add((byte)(0x5c));
						retVal.Add((byte)(0x29));
						break;
					case (byte)0x5c:
						retVal.Add((byte)(0x5c));
						retVal.Add((byte)(0x5c));
						break;
					default:
						retVal.Add(value[i]);
						break;
				}
			}
			return retVal.ToArray();
		}

		private static byte[] GetPDFPasswordBytes(string message)
		{
			byte[] retVal = new byte[32];
			int meslen;
			int i;

			i = 0;

			// Takes the first 32 chars, each cut to its low 8 bits, and fills the rest from the
			// start of the padding table. For example, a 5-char password gives 5 bytes plus 27
			// padding bytes, and an empty one gives the table itself.
			meslen = message.Length <= 32 ? message.Length : 32;

			for (; i < meslen; i++)
			{
				retVal[i] = (byte)message[i];
			}

			for (; i < 32; i++)
			{
				retVal[i] = pdfPassPadding[i - meslen];
			}

			return retVal;
		}

		private static byte[] GetPDFPasswordBytes(byte[] message)
		{
			byte[] retVal = new byte[32];
			int meslen;
			int i;

			i = 0;

			// Same rule for bytes. The 16-byte U hash is filled out with the first 16 padding
			// bytes.
			meslen = message.Length <= 32 ? message.Length : 32;

			for (; i < meslen; i++)
			{
				retVal[i] = message[i];
			}

			for (; i < 32; i++)
			{
				retVal[i] = pdfPassPadding[i - meslen];
			}

			return retVal;
		}

		/// <summary>
		/// keyLen must be at most 16, the MD5 digest size. The digest is truncated, never extended.
		/// </summary>
		private static byte[] GetMD5Key(byte[] data, int keyLen)
		{
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] encryptedKey = md5.ComputeHash(data);

			byte[] md5EncryptBytes = new byte[keyLen];

			for (int cnt = 0; cnt < keyLen; cnt++)
			{
				md5EncryptBytes[cnt] = encryptedKey[cnt];
			}
			return md5EncryptBytes;
		}

		private static string GetByteToHexString(byte[] value)
		{
			StringBuilder retVal = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				// Two uppercase hex digits per byte, with no separators.
				retVal.Append(value[i].ToString("X2"));
			}
			return retVal.ToString();
		}

		private static byte[] HextoBytes(string hex)
		{
			int w;
			int leng;
			byte[] retVal;

			// An odd trailing char is ignored, fewer than two chars return null, and non-hex text
			// makes Convert.ToByte throw. For example, "A1FF" gives A1 FF.
			leng = (hex.Length / 2);

			if (leng == 0)
			{
				return null;
			}

			retVal = new byte[leng];

			for (w = 0; w < leng; w++)
			{
				retVal[w] = System.Convert.ToByte(hex.Substring(w * 2, 2), 16);
			}
			return retVal;
		}

		private static void RandomNextBytes(byte[] array)
		{
			// The generator is a static shared by every instance, so each call takes the lock.
			lock(randomLock) {
				randomObject.GetBytes(array);
			}
		}

		/// <summary>
		/// 指定したパスワードを正規化します。
		/// </summary>
		/// <param name="password">パスワード</param>
		/// <returns>正準化されたパスワード</returns>
		private static string NormalizePassword(string password)
		{
			var origPasswordStr = new StringBuilder();
			// First pass: non-ASCII spaces become ASCII spaces and map-to-nothing chars are
			// dropped. The space test runs first, so U+200B turns into a space instead of being
			// removed.
			foreach(var ch in password)
			{
				var mappedCh = ch;
				if(IsNonAsciiSpace(mappedCh)) {
					mappedCh = ' ';
				}
				if(!IsMappedToNothing(mappedCh)) {
					origPasswordStr.Append(mappedCh);
				}
			}

			// After NFKC, each code point from UVSString goes through GetBaseCodePoint, and any
			// result that IsProhibited rejects is dropped.
			var uvsStringPasswordStr = new UVSString(origPasswordStr.ToString().Normalize(NormalizationForm.FormKC));
			origPasswordStr = new StringBuilder();
			foreach(uint ch in uvsStringPasswordStr)
			{
				var baseCh = UVSString.GetBaseCodePoint(ch);
				if(!IsProhibited(baseCh)) {
					origPasswordStr.Append(UVSString.ConvertFromUtf32(baseCh));
				}
			}

			return origPasswordStr.ToString();
		}

		/// <summary>
		/// 指定したUTF-32コードが、Prohibited扱いかどうか
		/// </summary>
		/// <param name="ch">UTF-32文字</param>
		/// <returns>Prohibited扱いかどうか</returns>
		private static bool IsProhibited(uint ch)
		{
			// A code point is prohibited if any single category test matches.
			return IsNonAsciiSpace(ch)
				|| IsAsciiControl(ch)
				|| IsNonAsciiControl(ch)
				|| IsPrivateUse(ch)
				|| IsNonCharacterCodePoint(ch)
				|| IsSurrogateCodePoint(ch)
				|| IsInappropriateForPlainText(ch)
				|| IsInappropriateForCanonical(ch)
				|| IsChangeDisplayProperties(ch)
				|| IsTagging(ch)
				;
		}
		
		private static bool IsTagging(uint ch)
		{
			return ch == 0xe0001
				|| (0xE0020 <= ch && ch <= 0xE007f)
				;
		}
		private static bool IsChangeDisplayProperties(uint ch)
		{
			return ch == 0x340 || ch == 0x341 || ch == 0x200e || ch == 0x200f
				|| (0x202a <= ch && ch <= 0x202e)
				|| (0x206a <= ch && ch <= 0x206f);
		}
		private static bool IsInappropriateForCanonical(uint ch)
		{
			return 0x2FF0 <= ch && ch <= 0x2FFB;
		}
		private static bool IsInappropriateForPlainText(uint ch)
		{
			return 0xFFF9 <= ch && ch <= 0xFFFD;
		}
		private static bool IsSurrogateCodePoint(uint ch)
		{
			return 0xD800 <= ch && ch <= 0xDFFF;
		}
		private static bool IsNonCharacterCodePoint(uint ch)
		{
			// Besides FDD0 to FDEF, this matches any code point whose low 16 bits are FFFE or
			// FFFF, in every plane, for example 0x1FFFE.
			return (0xFDD0 <= ch && ch <= 0xFDEF)
				|| ((ch & 0xFFFE) == 0xFFFE)
				|| ((ch & 0xFFFF) == 0xFFFF);
		}
		private static bool IsPrivateUse(uint ch)
		{
			return (0xE000 <= ch && ch <= 0xF8FF) 
				|| (0xF0000 <= ch && ch <= 0x10FFFD && ch != 0xFFFFF); // PDF1.7では除外する
		}
		private static bool IsNonAsciiControl(uint ch)
		{
			return (0x0080 <= ch && ch <= 0x009F) // Unicode control characters
				|| ch == 0x06DD || ch == 0x070F || ch == 0x180E
				|| ch == 0x200C || ch == 0x200D || ch == 0x2028
				|| ch == 0x2029 || ch == 0x2060 || ch == 0x2061
				|| ch == 0x2062 || ch == 0x2063
				|| (0x206a <= ch && ch <= 0x206f)
				|| ch == 0xFEFF
				|| (0xFFF9 <= ch && ch <= 0xFFFC)
				|| (0x1D173 <= ch && ch <= 0x1D17A)
				;
		}
		private static bool IsAsciiControl(uint ch)
		{
			return (0x00 <= ch && ch <= 0x1F)
				|| ch == 0x7F;
		}
		private static bool IsNonAsciiSpace(uint ch)
		{
			return (ch == 0x00A0)
				|| ch == 0x1680
				|| (0x2000 <= ch && ch <= 0x200B)
				|| ch == 0x202f || ch == 0x205f
				|| ch == 0x3000;
		}
		private static bool IsMappedToNothing(uint ch)
		{
			return ch == 0x00AD || ch == 0x034F || ch == 0x1806
				|| ch == 0x180B || ch == 0x180C || ch == 0x180D
				|| ch == 0x200B || ch == 0x200C || ch == 0x200D
				|| ch == 0x2060
				|| (0xFE00 <= ch && ch <= 0xFE0F)
				|| ch == 0xFEFF;
		}

		/// <summary>
		/// 暗号用の乱数生成器
		/// </summary>
		private static object randomLock = new object();
		/// <summary>
		/// A single cryptographic generator serves every instance, for file keys, salts, IVs and
		/// Perms filler.
		/// </summary>
		private static RandomNumberGenerator randomObject = new RNGCryptoServiceProvider();

		#region ENCRYPTパラメータ
		/// <summary>
		/// パスワードに利用する文字
		/// </summary>
		private static byte[] pdfPassPadding = 
		{
			0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00,
			0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08, 0x2E, 0x2E, 0x00, 0xB6,
			0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53,
			0x69, 0x7A
		};

		/// <summary>
		/// Appended only when deriving AES-128 per-object keys.
		/// </summary>
		private static byte[] aes128SALT = { 0x73, 0x41, 0x6C, 0x54 };

		/// <summary>
		/// オブジェクトのNO
		/// </summary>
		internal int m_ObjectID = 1;
		#endregion

		#region ENCRYPTオブジェクト
		/// <summary>
		/// フィルタの有無
		/// </summary>
		internal bool m_IsEncrypt;

		/// <summary>
		/// ファイルID
		/// </summary>
		internal string m_FileID = "";

		/// <summary>
		/// オーナーパスワード
		/// </summary>
		internal string m_OwnerPassword = "";

		/// <summary>
		/// ユーザーパスワード
		/// </summary>
		internal string m_UserPassword = "";
		
		/// <summary>
		/// 暗号化方式
		/// </summary>
		internal EncryptionType m_PDFEncryptionType = EncryptionType.Acrobat6_RC4_128;
		
		/// <summary>
		/// 権限
		/// </summary>
		internal Permit m_PDFPermit = Permit.Initial;

		/// <summary>
		/// 暗号化キー
		/// </summary>
		internal byte[] m_encryptKey;

		/// <summary>
		/// O
		/// </summary>
		internal byte[] m_ParamO;

		/// <summary>
		/// OE
		/// </summary>
		internal byte[] m_ParamOE;

		/// <summary>
		/// U
		/// </summary>
		internal byte[] m_ParamU;

		/// <summary>
		/// UE
		/// </summary>
		internal byte[] m_ParamUE;

		/// <summary>
		/// Perms
		/// </summary>
		internal byte[] m_ParamPerms;

		/// <summary>
		/// 権限
		/// </summary>
		internal int m_ParamP;

		/// <summary>
		/// 暗号化レベル
		/// </summary>
		internal int m_ParamR;

		/// <summary>
		/// 暗号化レベル
		/// </summary>
		internal int m_ParamV;
		
		/// <summary>
		/// 暗号化PDFパスワードの長さ 
		/// </summary>
		internal int m_PasswordLength;
		
		/// <summary>
		/// 全てのメタデータを暗号化するかどうか
		/// </summary>
		internal bool m_EncryptMetadata = true;

		#endregion
	}
}
