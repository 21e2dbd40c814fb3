/*
 * Checks PDF passwords, derives the document encryption key, and uses that key to encrypt or
 * decrypt strings and streams. Open reads an Encrypt dictionary and settles the version, revision,
 * key length and crypt method for strings, streams and embedded files. It then tries password
 * candidates in a fixed order until one gives a key that matches the stored O/U check values.
 * Create goes the other way: it builds a fresh key and a new Encrypt dictionary. The handler keeps
 * the file key and the crypt filter table, and Decrypt and Encrypt walk values recursively,
 * deriving per-object keys from the enclosing reference.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using BribeRio.Pdf.Engine.Reading;

namespace BribeRio.Pdf.Engine.Security;

/// <summary>Standard password security handler for PDF encryption versions 1, 2, 4 and 5.</summary>
internal sealed class PdfStandardSecurityHandler
{
	/// <summary>
	/// Fixed 32-byte sequence that fills short passwords in Pad and seeds the U value in ComputeU.
	/// </summary>
	private static readonly byte[] PasswordPadding =
	[
		0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
		0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A
	];

	/// <summary>
	/// Document key. Every per-object key in ObjectKey starts from it, and AESV3 data uses it
	/// directly.
	/// </summary>
	private readonly byte[] fileKey;
	/// <summary>
	/// Crypt filter names from CF mapped to their methods. TransformStream looks up Crypt stream
	/// filter names here.
	/// </summary>
	private readonly Dictionary<string, PdfCryptMethod> filters;

	internal int Version { get; }
	internal int Revision { get; }
	internal PdfCryptMethod StringMethod { get; }
	internal PdfCryptMethod StreamMethod { get; }
	internal PdfCryptMethod EmbeddedFileMethod { get; }
	internal bool EncryptMetadata { get; }
	internal PdfPermissions Permissions { get; }
	/// <summary>
	/// True when the accepted password matched as owner. Handlers built by Create always set it.
	/// </summary>
	internal bool OwnerAuthenticated { get; }
	internal ReadOnlySpan<byte> FileKey => fileKey;

	private PdfStandardSecurityHandler (
		int version, int revision, byte[] fileKey, Dictionary<string, PdfCryptMethod> filters,
		PdfCryptMethod strings, PdfCryptMethod streams, PdfCryptMethod embeddedFiles, bool encryptMetadata,
		int permissions, bool owner)
	{
		Version = version;
		Revision = revision;
		this.fileKey = fileKey;
		this.filters = filters;
		StringMethod = strings;
		StreamMethod = streams;
		EmbeddedFileMethod = embeddedFiles;
		EncryptMetadata = encryptMetadata;
		OwnerAuthenticated = owner;

		// Only bits in 0xF3C survive, e.g. P = -4 (0xFFFFFFFC) keeps 0xF3C. For revision 2, only
		// four flags are kept and each also grants its paired flag, so a file that allows printing
		// also reports PrintHighQuality.
		var value = (PdfPermissions)(permissions & 0xF3C);

		if (revision == 2) {
			value &= PdfPermissions.Print | PdfPermissions.ModifyContents | PdfPermissions.CopyContent | PdfPermissions.Annotate;

			if (value.HasFlag(PdfPermissions.Print)) {
				value |= PdfPermissions.PrintHighQuality;
			}

			if (value.HasFlag(PdfPermissions.ModifyContents)) {
				value |= PdfPermissions.AssembleDocument;
			}

			if (value.HasFlag(PdfPermissions.CopyContent)) {
				value |= PdfPermissions.ExtractForAccessibility;
			}

			if (value.HasFlag(PdfPermissions.Annotate)) {
				value |= PdfPermissions.FillForms;
			}
		}

		Permissions = value;
	}

	internal static PdfStandardSecurityHandler Open (
		PdfDictionary encrypt, Func<PdfValue, PdfValue> resolve, byte[] fileId, string? password)
	{
		// Resolves indirect values and returns PdfNull for absent keys, so later checks treat
		// absent and null entries alike.
		PdfValue get (string key) => encrypt.Entries.TryGetValue(key, out var value) ? resolve(value) : PdfNull.Instance;

		if (get("Filter") is not PdfName filter) {
			throw new FormatException("PDF Encrypt dictionary has no Filter.");
		}

		if (filter.Value != "Standard") {
			throw new NotSupportedException($"PDF security handler /{filter.Value} is not supported.");
		}

		// A missing V counts as 0, which fails the check below. The clamps keep huge numbers in
		// int range before comparing.
		int version = get("V") is PdfNull ? 0 : (int)Math.Clamp(Integer(get("V")), -1, 99);
		int revision = (int)Math.Clamp(Integer(get("R")), -1, 99);
		// The last clause demands V5 exactly when R is 5 or 6, so V4 R5 and V5 R4 are both
		// rejected.
		if (version is not (1 or 2 or 4 or 5) || revision is < 2 or > 6 || version == 5 != revision >= 5) {
			throw new NotSupportedException($"PDF encryption V{version} R{revision} is not supported.");
		}
		int permissions = Permission(get("P"));
		// EncryptMetadata only counts from V4 upward. Anything but an explicit false, including
		// absence, means metadata is encrypted.
		bool encryptMetadata = version < 4 || get("EncryptMetadata") is not PdfBoolean { Value: false };
		byte[] o = Bytes(get("O"), "O");
		byte[] u = Bytes(get("U"), "U");

		var filters = new Dictionary<string, PdfCryptMethod>(StringComparer.Ordinal);
		// Maps a StmF, StrF or EFF name to a method: absent gives the fallback, Identity is built
		// in, and any other name must already be in filters. It must therefore run only after the
		// CF loop below.
		PdfCryptMethod method (string key, PdfCryptMethod fallback)
		{
			PdfValue value = get(key);
			if (value is PdfNull) {
				return fallback;
			}
			if (value is not PdfName name) {
				throw new FormatException("PDF Encrypt " + key + " must be a name.");
			}
			if (name.Value == "Identity") {
				return PdfCryptMethod.Identity;
			}
			return filters.TryGetValue(name.Value, out var result) ? result
				: throw new FormatException("PDF crypt filter /" + name.Value + " is not defined.");
		}

		int keyLength;
		PdfCryptMethod strings, streams, embedded;
		if (version < 4) {
			// V1 fixes a 5-byte key. V2 and V3 read Length in bits with a default of 40, e.g.
			// Length 128 gives 16 bytes.
			keyLength = version == 1 ? 5 : KeyBytes(get("Length") is PdfNull ? 40 : Integer(get("Length")));
			strings = streams = embedded = PdfCryptMethod.Rc4;
		}
		else {
			var lengths = new Dictionary<string, int>(StringComparer.Ordinal);
			if (get("CF") is PdfDictionary cf) {
				foreach (var (key, raw) in cf.Entries) {
					if (resolve(raw) is not PdfDictionary cryptFilter) {
						throw new FormatException("PDF crypt filter must be a dictionary.");
					}

					PdfValue cfm = cryptFilter.Entries.TryGetValue("CFM", out var rawMethod) ? resolve(rawMethod) : PdfNull.Instance;
					// A missing CFM and /None both mean no encryption for that filter.
					filters[key] = cfm switch
					{
						PdfNull => PdfCryptMethod.Identity,
						PdfName { Value: "None" } => PdfCryptMethod.Identity,
						PdfName { Value: "V2" } => PdfCryptMethod.Rc4,
						PdfName { Value: "AESV2" } => PdfCryptMethod.AesV2,
						PdfName { Value: "AESV3" } => PdfCryptMethod.AesV3,
						PdfName name => throw new NotSupportedException($"PDF crypt filter method /{name.Value} is not supported."),
						_ => throw new FormatException("PDF crypt filter CFM must be a name.")
					};
					// Per-filter lengths are recorded only when numeric. Below, only the length of
					// the StmF filter is used.
					if (cryptFilter.Entries.TryGetValue("Length", out var rawLength) && resolve(rawLength) is PdfNumber length) {
						lengths[key] = (int)length.Value;
					}
				}
			}
			// Streams are resolved before EFF because embedded files fall back to the stream
			// method.
			streams = method("StmF", PdfCryptMethod.Identity);
			strings = method("StrF", PdfCryptMethod.Identity);
			embedded = method("EFF", streams);
			// V5 always uses 32 bytes, and AESV2 on streams or strings forces 16. Otherwise the
			// StmF filter Length sets the size, default 128 bits. Values under 40 are read as
			// bytes and multiplied by 8, so Length 16 becomes 128 bits, which is 16 bytes.
			keyLength = version == 5 ? 32
				: streams == PdfCryptMethod.AesV2 || strings == PdfCryptMethod.AesV2 ? 16
				: KeyBytes(get("StmF") is PdfName streamFilter && lengths.TryGetValue(streamFilter.Value, out var bits)
					? bits < 40 ? bits * 8L : bits
					: 128);
			if (version == 4 && (streams == PdfCryptMethod.AesV3 || strings == PdfCryptMethod.AesV3 || embedded == PdfCryptMethod.AesV3)) {
				throw new FormatException("AESV3 crypt filters require encryption version 5.");
			}
		}

		// Order is: supplied password as owner, then as user, then the empty user password unless
		// the supplied one was already empty. A null password tries only the empty user password.
		var candidates = new List<(string Password, bool Owner)>();
		if (password is not null) {
			candidates.Add((password, true));
			candidates.Add((password, false));
		}
		if (password is not { Length: 0 }) {
			candidates.Add(("", false));
		}
		foreach (var (candidatePassword, asOwner) in candidates) {
			// Revisions below 5 check the Latin-1 padded password with RC4/MD5. Revisions 5 and 6
			// use Aes256Key, which also reads OE or UE through get. The first non-null key wins.
			byte[]? key = revision < 5
				? asOwner ? Rc4OwnerKey(revision, candidatePassword, o, u, permissions, fileId, keyLength, encryptMetadata)
					: Rc4UserKey(revision, Pad(candidatePassword), o, u, permissions, fileId, keyLength, encryptMetadata)
				: Aes256Key(revision, candidatePassword, asOwner, o, u, get);
			if (key is not null) {
				return new PdfStandardSecurityHandler(version, revision, key, filters, strings, streams, embedded, encryptMetadata, permissions, asOwner);
			}
		}
		// The flag records whether a non-empty password was supplied.
		throw new PdfPasswordException(password is { Length: > 0 });
	}

	/// <summary>
	/// Derives a candidate key from the padded password, recomputes U and compares it to the stored
	/// U in fixed time. Revision 2 compares all 32 bytes. Later revisions compare 16, because
	/// ComputeU fills the rest with zeros.
	/// </summary>
	private static byte[]? Rc4UserKey (
		int revision, byte[] paddedUser, byte[] o, byte[] u, int permissions, byte[] fileId, int keyLength, bool encryptMetadata)
	{
		if (o.Length < 32 || u.Length < (revision == 2 ? 32 : 16)) {
			throw new FormatException("PDF Encrypt O or U is too short.");
		}

		byte[] key = Rc4FileKey(revision, paddedUser, o, permissions, fileId, keyLength, encryptMetadata);
		byte[] computed = ComputeU(revision, key, fileId);
		int compare = revision == 2 ? 32 : 16;
		return !CryptographicOperations.FixedTimeEquals(computed.AsSpan(0, compare), u.AsSpan(0, compare)) ? null : key;
	}

	/// <summary>
	/// Recovers the padded user password by decrypting O with an owner-derived key, then validates
	/// that password through Rc4UserKey.
	/// </summary>
	private static byte[]? Rc4OwnerKey (
		int revision, string ownerPassword, byte[] o, byte[] u, int permissions, byte[] fileId, int keyLength, bool encryptMetadata)
	{
		if (o.Length < 32) {
			throw new FormatException("PDF Encrypt O is too short.");
		}

		byte[] ownerKey = OwnerRc4Key(revision, Pad(ownerPassword), keyLength);
		byte[] padded = o[..32];
		if (revision == 2) {
			padded = Rc4(ownerKey, padded);
		}
		else {
			// Undoes Create's passes in reverse order, key XOR 19 down to XOR 0, where XOR 0 is
			// the plain key used first when O was built.
			for (int i = 19; i >= 0; i--) {
				padded = Rc4(Xor(ownerKey, i), padded);
			}
		}
		return Rc4UserKey(revision, padded, o, u, permissions, fileId, keyLength, encryptMetadata);
	}

	/// <summary>
	/// In the U or O table, bytes 0-31 hold the check hash, 32-39 the validation salt and 40-47 the
	/// key salt. Owner hashes also take the first 48 bytes of U. On a match, a second hash with the
	/// key salt becomes the AES-256 key that unwraps OE or UE into the 32-byte file key.
	/// </summary>
	private static byte[]? Aes256Key (
		int revision, string password, bool owner, byte[] o, byte[] u, Func<string, PdfValue> get)
	{
		if (o.Length < 48 || u.Length < 48) {
			throw new FormatException("PDF Encrypt O or U is too short for AES-256.");
		}

		byte[] passwordbytes = Utf8Password(password);
		ReadOnlySpan<byte> user = owner ? u.AsSpan(0, 48) : ReadOnlySpan<byte>.Empty;
		byte[] table = owner ? o : u;
		if (!CryptographicOperations.FixedTimeEquals(Hash(revision, passwordbytes, table.AsSpan(32, 8), user), table.AsSpan(0, 32))) {
			return null;
		}

		byte[] encrypted = Bytes(get(owner ? "OE" : "UE"), owner ? "OE" : "UE");
		if (encrypted.Length < 32) {
			throw new FormatException("PDF Encrypt OE or UE is too short.");
		}
		using var aes = Aes.Create();
		aes.Key = Hash(revision, passwordbytes, table.AsSpan(40, 8), user);
		// A zero IV and no padding are used because the wrapped value is exactly two blocks.
		return aes.DecryptCbc(encrypted.AsSpan(0, 32), new byte[16], PaddingMode.None);
	}

	internal static (PdfStandardSecurityHandler Handler, PdfDictionary Encrypt) Create (
		PdfSecurityOptions options, byte[] fileId)
	{
		ArgumentNullException.ThrowIfNull(options);

		// Bits set in 0xFFFFF0C0 are always on. The remaining bits come from options.Permissions.
		int permissions = unchecked((int)0xFFFFF0C0) | (int)options.Permissions;
		// Aes128 selects revision 4 with AESV2 and a 16-byte key. Every other algorithm value
		// selects revision 6 with AESV3 and 32 bytes.
		if (options.Algorithm == PdfEncryptionAlgorithm.Aes128) {
			return Create(
				4, PdfCryptMethod.AesV2, 16, options.UserPassword, options.OwnerPassword, permissions,
				options.EncryptMetadata, fileId);
		}

		return Create(
			6, PdfCryptMethod.AesV3, 32, options.UserPassword, options.OwnerPassword, permissions,
			options.EncryptMetadata, fileId);
	}

	internal static (PdfStandardSecurityHandler Handler, PdfDictionary Encrypt) Create (
		int revision, PdfCryptMethod method, int keyLength, string? userPassword, string? ownerPassword,
		int permissions, bool encryptMetadata, byte[] fileId)
	{
		int version = revision switch
		{
			2 => 1,
			3 => 2,
			4 => 4,
			5 or 6 => 5,
			_ => throw new ArgumentOutOfRangeException(nameof(revision))
		};
		// Revision 2 forces a 5-byte key whatever the caller passed. Length is written in bits,
		// e.g. 16 bytes becomes 128.
		if (revision == 2) {
			keyLength = 5;
		}

		var entries = new Dictionary<string, PdfValue>(StringComparer.Ordinal)
		{
			["Filter"] = new PdfName("Standard"),
			["V"] = new PdfNumber(version),
			["R"] = new PdfNumber(revision),
			["Length"] = new PdfNumber(keyLength * 8),
			["P"] = new PdfNumber(permissions)
		};
		var filters = new Dictionary<string, PdfCryptMethod>(StringComparer.Ordinal);
		byte[] key;
		if (revision >= 5) {
			// Each 16-byte random salt is split in two: the first 8 bytes salt the check hash and
			// the last 8 derive the wrapping key. The owner table hashes the whole 48-byte user
			// table, so U must be built first, matching what Aes256Key passes for owners.
			key = RandomNumberGenerator.GetBytes(32);
			byte[] userBytes = Utf8Password(userPassword!);
			byte[] ownerBytes = Utf8Password(ownerPassword!);

			byte[] validation = RandomNumberGenerator.GetBytes(16);
			byte[] keySalt = RandomNumberGenerator.GetBytes(16);
			byte[] userTable = [.. Hash(revision, userBytes, validation.AsSpan(0, 8)), .. validation];
			byte[] ownerTable = [.. Hash(revision, ownerBytes, keySalt.AsSpan(0, 8), userTable), .. keySalt];

			using var aes = Aes.Create();
			aes.Key = Hash(revision, userBytes, validation.AsSpan(8, 8));
			entries["UE"] = new PdfString(aes.EncryptCbc(key, new byte[16], PaddingMode.None));
			aes.Key = Hash(revision, ownerBytes, keySalt.AsSpan(8, 8), userTable);
			entries["OE"] = new PdfString(aes.EncryptCbc(key, new byte[16], PaddingMode.None));

			// Bytes 0-3 hold P little-endian, 4-7 hold 0xFF, byte 8 is T or F for EncryptMetadata,
			// 9-11 are the letters "adb" and 12-15 are random. The block is encrypted with the
			// file key as one ECB block.
			byte[] permissionBlock = new byte[16];
			BinaryPrimitives.WriteInt32LittleEndian(permissionBlock, permissions);
			permissionBlock[4] = permissionBlock[5] = permissionBlock[6] = permissionBlock[7] = 0xFF;
			permissionBlock[8] = encryptMetadata ? (byte)'T' : (byte)'F';
			permissionBlock[9] = (byte)'a';
			permissionBlock[10] = (byte)'d';
			permissionBlock[11] = (byte)'b';
			RandomNumberGenerator.Fill(permissionBlock.AsSpan(12));
			aes.Key = key;
			entries["Perms"] = new PdfString(aes.EncryptEcb(permissionBlock, PaddingMode.None));
			entries["U"] = new PdfString(userTable);
			entries["O"] = new PdfString(ownerTable);
		}
		else {
			// O is the padded user password RC4-encrypted with the owner-derived key. For revision
			// 3 and later it gets 19 more passes with key XOR i. The file key hashes this O, so O
			// must exist before Rc4FileKey runs.
			byte[] o = Rc4(OwnerRc4Key(revision, Pad(ownerPassword!), keyLength), Pad(userPassword!));
			if (revision >= 3) {
				for (int i = 1; i <= 19; i++) {
					o = Rc4(Xor(OwnerRc4Key(revision, Pad(ownerPassword!), keyLength), i), o);
				}
			}
			key = Rc4FileKey(revision, Pad(userPassword!), o, permissions, fileId, keyLength, encryptMetadata);
			entries["O"] = new PdfString(o);
			entries["U"] = new PdfString(ComputeU(revision, key, fileId));
		}

		// One filter, StdCF, serves both streams and strings. Its Length is written in bytes,
		// which Open reads back as under 40 and multiplies by 8.
		if (version >= 4) {
			string cfm = method switch { PdfCryptMethod.Rc4 => "V2", PdfCryptMethod.AesV2 => "AESV2", PdfCryptMethod.AesV3 => "AESV3", _ => throw new ArgumentOutOfRangeException(nameof(method)) };
			entries["CF"] = new PdfDictionary(new Dictionary<string, PdfValue>(StringComparer.Ordinal)
			{
				["StdCF"] = new PdfDictionary(new Dictionary<string, PdfValue>(StringComparer.Ordinal)
				{
					["Type"] = new PdfName("CryptFilter"),
					["CFM"] = new PdfName(cfm),
					["AuthEvent"] = new PdfName("DocOpen"),
					["Length"] = new PdfNumber(keyLength)
				})
			});
			entries["StmF"] = new PdfName("StdCF");
			entries["StrF"] = new PdfName("StdCF");
			entries["EncryptMetadata"] = new PdfBoolean(encryptMetadata);
			filters["StdCF"] = method;
		}
		else {
			// Below V4 there is no filter table, so all data uses RC4.
			method = PdfCryptMethod.Rc4;
		}

		// Handlers below V4 always encrypt metadata, matching how Open reads them.
		return (new PdfStandardSecurityHandler(
			version, revision, key, filters, method, method, method, encryptMetadata || version < 4,
			permissions, true), new PdfDictionary(entries));
	}

	/// <summary>
	/// Cryptographic failures are rethrown as FormatException, with the original kept as the inner
	/// exception.
	/// </summary>
	internal PdfValue Decrypt (PdfValue value, PdfReference reference)
	{
		try {
			return Transform(value, reference, true, 0);
		}
		catch (CryptographicException exception) {
			throw new FormatException("Encrypted PDF data is damaged.", exception);
		}
	}

	internal PdfValue Encrypt (PdfValue value, PdfReference reference) => Transform(value, reference, false, 0);

	/// <summary>
	/// Builds a transformed copy of the value. Every nested value uses the enclosing object's
	/// reference for its key. The depth limit stops runaway nesting. XRef streams are returned
	/// untouched. Other streams have their dictionary transformed before their data.
	/// </summary>
	private PdfValue Transform (PdfValue value, PdfReference reference, bool decrypt, int depth)
	{
		if (depth > 128) {
			throw new FormatException("Encrypted PDF value nesting exceeds the supported limit.");
		}

		return value switch
		{
			PdfString text => new PdfString(Apply(StringMethod, text.Bytes, reference, decrypt)),
			PdfArray array => new PdfArray(array.Items.Select(item => Transform(item, reference, decrypt, depth + 1)).ToList()),
			PdfDictionary dictionary => TransformDictionary(dictionary, reference, decrypt, depth),
			PdfStream xref when xref.Dictionary.Entries.GetValueOrDefault("Type") is PdfName { Value: "XRef" } => value,
			PdfStream stream => TransformStream(
				new PdfStream(TransformDictionary(stream.Dictionary, reference, decrypt, depth), stream.Data), reference,
				decrypt),
			_ => value
		};
	}

	private PdfDictionary TransformDictionary (PdfDictionary dictionary, PdfReference reference, bool decrypt, int depth)
	{
		// Signature dictionaries are recognised by Type Sig or DocTimeStamp, or by a ByteRange
		// array together with a Contents string. Their Contents stays as it is, and every other
		// entry is transformed.
		bool signature = dictionary.Entries.GetValueOrDefault("Type") is PdfName { Value: "Sig" or "DocTimeStamp" }
			|| dictionary.Entries.GetValueOrDefault("ByteRange") is PdfArray && dictionary.Entries.GetValueOrDefault("Contents") is PdfString;

		return new PdfDictionary(dictionary.Entries.ToDictionary(
			entry => entry.Key,
			entry => signature && entry.Key == "Contents" ? entry.Value : Transform(entry.Value, reference, decrypt, depth + 1),
			StringComparer.Ordinal));
	}

	private PdfStream TransformStream (PdfStream stream, PdfReference reference, bool decrypt)
	{
		var entries = stream.Dictionary.Entries;
		var type = entries.GetValueOrDefault("Type") as PdfName;
		// XRef streams are left unchanged. Metadata streams are also left unchanged when
		// EncryptMetadata is false.
		if (type?.Value == "XRef" || type?.Value == "Metadata" && !EncryptMetadata) {
			return stream;
		}

		var method = type?.Value == "EmbeddedFile" ? EmbeddedFileMethod : StreamMethod;
		// When decrypting V4 or later, a leading Crypt filter picks the method from the Name in
		// the first DecodeParms, and a missing Name or Identity means no decryption. The Crypt
		// entry and its parameters are removed from a copy of the dictionary, so later decoding
		// does not see them.
		if (decrypt && Version >= 4) {
			var filter = FirstFilter(entries.GetValueOrDefault("Filter"));
			if (filter?.Value == "Crypt") {
				PdfValue? decodeParameters = entries.GetValueOrDefault("DecodeParms");
				PdfDictionary? decode = decodeParameters as PdfDictionary
					?? (decodeParameters is PdfArray { Items.Count: > 0 } array
					? array.Items[0] as PdfDictionary
					: null);
				var name = decode?.Entries.GetValueOrDefault("Name");
				method = name is PdfName named && named.Value != "Identity"
					? filters.TryGetValue(named.Value, out var defined) ? defined
						: throw new FormatException("PDF crypt filter /" + named.Value + " is not defined.")
					: PdfCryptMethod.Identity;
				var copy = new Dictionary<string, PdfValue>(entries, StringComparer.Ordinal);
				RemoveFirst(copy, "Filter");
				RemoveFirst(copy, "DecodeParms");
				stream = new PdfStream(new PdfDictionary(copy), stream.Data);
			}
		}

		return new PdfStream(
			stream.Dictionary, Apply(method, stream.Data, reference, decrypt));
	}

	/// <summary>
	/// Filter may be a single name or an array. Returns the first name, or null.
	/// </summary>
	private static PdfName? FirstFilter (PdfValue? filter) => filter as PdfName ?? (filter is PdfArray { Items.Count: > 0 } array
		? array.Items[0] as PdfName
		: null);

	/// <summary>
	/// An array with two or more items loses only its first item. A single value, or a shorter
	/// array, removes the key.
	/// </summary>
	private static void RemoveFirst (Dictionary<string, PdfValue> entries, string key)
	{
		if (!entries.TryGetValue(key, out var value)) {
			return;
		}
		if (value is PdfArray { Items.Count: > 1 } array) {
			entries[key] = new PdfArray(array.Items.Skip(1).ToList());
		}
		else {
			entries.Remove(key);
		}
	}

	/// <summary>
	/// RC4 is the same operation in both directions. AESV2 uses a salted per-object key. Any
	/// remaining method, AESV3, uses the file key directly.
	/// </summary>
	private byte[] Apply (PdfCryptMethod method, byte[] data, PdfReference reference, bool decrypt) => method switch
	{
		PdfCryptMethod.Identity => data,
		PdfCryptMethod.Rc4 => Rc4(ObjectKey(reference, false), data),
		PdfCryptMethod.AesV2 => decrypt ? AesDecrypt(ObjectKey(reference, true), data) : AesEncrypt(ObjectKey(reference, true), data),
		_ => decrypt ? AesDecrypt(fileKey, data) : AesEncrypt(fileKey, data)
	};

	private byte[] ObjectKey (PdfReference reference, bool aes)
	{
		// The key is the file key plus the low 3 bytes of the object number and the low 2 bytes of
		// the generation, little-endian, plus "sAlT" for AES. It is hashed with MD5 and cut to
		// min(n+5, 16) bytes, so a 5-byte key gives 10 and a 16-byte key gives 16.
		var value = new byte[fileKey.Length + 5 + (aes ? 4 : 0)];
		fileKey.CopyTo(value, 0);
		int offset = fileKey.Length;
		value[offset] = (byte)reference.ObjectNumber;
		value[offset + 1] = (byte)(reference.ObjectNumber >> 8);
		value[offset + 2] = (byte)(reference.ObjectNumber >> 16);
		value[offset + 3] = (byte)reference.Generation;
		value[offset + 4] = (byte)(reference.Generation >> 8);
		if (aes) {
			"sAlT"u8.CopyTo(value.AsSpan(offset + 5));
		}
		return MD5.HashData(value)[..Math.Min(fileKey.Length + 5, 16)];
	}

	private static byte[] AesDecrypt (byte[] key, byte[] data)
	{
		// The first 16 bytes are the IV, so input of 16 bytes or fewer yields an empty result.
		if (data.Length <= 16) {
			return [];
		}
		if (data.Length % 16 != 0) {
			throw new FormatException("AES-encrypted PDF data is not a whole number of blocks.");
		}
		using var aes = Aes.Create();
		aes.Key = key;
		var result = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16), PaddingMode.None);
		// The padding is stripped only when the last byte n is 1-16 and the last n bytes all equal
		// n. For example, a tail of 04 04 04 04 trims 4 bytes.
		byte count = result[^1];
		return count is > 0 and <= 16 && result.AsSpan(result.Length - count).IndexOfAnyExcept(count) < 0
			? result[..^count] : result;
	}

	private static byte[] AesEncrypt (byte[] key, byte[] data)
	{
		using var aes = Aes.Create();
		aes.Key = key;
		// The random IV is prepended. PKCS7 always adds padding, so 20 bytes become 16 + 32 = 48
		// and 16 bytes become 16 + 32.
		var iv = RandomNumberGenerator.GetBytes(16);
		var encrypted = aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
		var result = new byte[iv.Length + encrypted.Length];
		iv.CopyTo(result.AsSpan(0, iv.Length));
		encrypted.CopyTo(result.AsSpan(iv.Length, encrypted.Length));

		return result;
	}

	private static byte[] Rc4FileKey (
		int revision, byte[] paddedPassword, byte[] o, int permissions, byte[] fileId, int keyLength, bool encryptMetadata)
	{
		// The MD5 input is the padded password, the first 32 bytes of O, P as 4 little-endian
		// bytes and the file ID. Revision 4 and later with unencrypted metadata add four 0xFF
		// bytes.
		using var hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
		hash.AppendData(paddedPassword);
		hash.AppendData(o.AsSpan(0, 32));
		Span<byte> permission = stackalloc byte[4];
		BinaryPrimitives.WriteInt32LittleEndian(permission, permissions);
		hash.AppendData(permission);
		hash.AppendData(fileId);
		if (revision >= 4 && !encryptMetadata) {
			hash.AppendData(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });
		}

		byte[] result = hash.GetHashAndReset();
		// Revision 3 and later re-hash the first keyLength bytes 50 times. The result is then cut
		// to keyLength bytes.
		if (revision >= 3) {
			for (int i = 0; i < 50; i++) {
				result = MD5.HashData(result.AsSpan(0, keyLength));
			}
		}
		return result[..keyLength];
	}

	private static byte[] ComputeU (int revision, byte[] key, byte[] fileId)
	{
		// Revision 2 gives 32 bytes: the padding RC4-encrypted with the key.
		if (revision == 2) {
			return Rc4(key, PasswordPadding);
		}
		// Later revisions RC4-encrypt MD5(padding + file ID) in 20 passes (key, then key XOR 1 to
		// 19) and append 16 zero bytes to reach 32.
		byte[] seed = [.. PasswordPadding, .. fileId];
		byte[] hash = Rc4(
			key, MD5.HashData(seed));
		for (int i = 1; i <= 19; i++) {
			hash = Rc4(Xor(key, i), hash);
		}
		return [.. hash, .. new byte[16]];
	}

	private static byte[] OwnerRc4Key (int revision, byte[] paddedOwner, int keyLength)
	{
		// Revision 3 and later hash 50 extra times. The key is cut to 5 bytes for revision 2,
		// otherwise to keyLength.
		byte[] key = MD5.HashData(paddedOwner);
		if (revision >= 3) {
			for (int i = 0; i < 50; i++) {
				key = MD5.HashData(key);
			}
		}
		return key[..(revision == 2 ? 5 : keyLength)];
	}

	internal static byte[] Hash (int revision, byte[] password, ReadOnlySpan<byte> salt, ReadOnlySpan<byte> userKey = default)
	{
		// Revision 5 returns plain SHA-256 of password, salt and user key.
		byte[] k = SHA256.HashData([.. password, .. salt, .. userKey]);
		if (revision == 5) {
			return k;
		}

		using var aes = Aes.Create();
		// Runs at least 64 rounds, then continues while the last ciphertext byte exceeds the round
		// index minus 32. Each round encrypts 64 copies of password+K+userKey with AES-128-CBC,
		// using K's first 16 bytes as the key and the next 16 as the IV. Because there are 64
		// copies, the length is always whole blocks, so no padding is needed. The sum of the first
		// 16 ciphertext bytes mod 3 picks SHA-256, 384 or 512.
		for (int i = 0, e = 0; i < 64 || e > i - 32; i++) {
			int size = password.Length + k.Length + userKey.Length;
			var repeated = new byte[size * 64];
			for (int n = 0; n < 64; n++) {
				int offset = n * size;
				password.CopyTo(repeated, offset);
				k.CopyTo(repeated, offset + password.Length);
				userKey.CopyTo(repeated.AsSpan(offset + password.Length + k.Length));
			}

			aes.Key = k[..16];
			byte[] encrypted = aes.EncryptCbc(repeated, k.AsSpan(16, 16), PaddingMode.None);
			int remainder = 0;
			for (int n = 0; n < 16; n++) {
				remainder += encrypted[n];
			}

			e = encrypted[^1];
			k = (remainder % 3) switch
			{
				0 => SHA256.HashData(encrypted),
				1 => SHA384.HashData(encrypted),
				_ => SHA512.HashData(encrypted)
			};
		}
		return k[..32];
	}

	private static byte[] Pad (string password)
	{
		// Latin-1 bytes are cut at 32 or topped up from the start of PasswordPadding. A
		// 5-character password keeps 5 bytes plus 27 padding bytes, and an empty one becomes the
		// whole padding.
		byte[] bytes = Encoding.Latin1.GetBytes(password);
		var result = new byte[32];
		int count = Math.Min(32, bytes.Length);
		bytes.AsSpan(0, count).CopyTo(result);
		PasswordPadding.AsSpan(0, 32 - count).CopyTo(result.AsSpan(count));
		return result;
	}

	internal static byte[] Utf8Password (string password)
	{
		var normalizedPassword = new StringBuilder(password.Length);
		foreach (var c in password) {
			switch (c) {
				// The listed space-like characters become ASCII spaces. The next case drops the
				// listed invisible characters. The text is then NFKC-normalised, UTF-8 encoded and
				// capped at 127 bytes.
				case '\u00A0' or '\u1680' or >= '\u2000' and <= '\u200B' or '\u202F' or '\u205F' or '\u3000':
					normalizedPassword.Append(' ');
					break;
				case '\u00AD' or '\u034F' or '\u1806' or >= '\u180B' and <= '\u180D' or '\u200C' or '\u200D' or '\u2060' or >= '\uFE00' and <= '\uFE0F' or '\uFEFF':
					break;
				default:
					normalizedPassword.Append(c);
					break;
			}
		}

		byte[] utf8 = Encoding.UTF8.GetBytes(normalizedPassword.ToString().Normalize(NormalizationForm.FormKC));
		return utf8.Length <= 127 ? utf8 : utf8[..127];
	}

	internal static byte[] Rc4 (ReadOnlySpan<byte> key, ReadOnlySpan<byte> data)
	{
		// Key schedule over a 256-byte state on the stack, cycling through the key bytes. The same
		// call both encrypts and decrypts.
		Span<byte> state = stackalloc byte[256];
		for (int i = 0; i < 256; i++) {
			state[i] = (byte)i;
		}

		for (int i = 0, j = 0; i < 256; i++) {
			j = j + state[i] + key[i % key.Length] & 255;
			(state[i], state[j]) = (state[j], state[i]);
		}

		var result = new byte[data.Length];
		for (int n = 0, i = 0, j = 0; n < data.Length; n++) {
			i = i + 1 & 255;
			j = j + state[i] & 255;
			(state[i], state[j]) = (state[j], state[i]);
			result[n] = (byte)(data[n] ^ state[state[i] + state[j] & 255]);
		}
		return result;
	}

	/// <summary>
	/// XORs each key byte with the low byte of value, giving the round keys for passes 1 to 19.
	/// </summary>
	private static byte[] Xor (byte[] key, int value) => [.. key.Select(b => (byte)(b ^ value))];

	private static int KeyBytes (long bits)
	{
		// For example, 40 gives 5 and 128 gives 16, while 44 is rejected.
		if (bits < 40 || bits > 128 || bits % 8 != 0) {
			throw new FormatException("PDF encryption key length must be 40 to 128 bits in steps of 8.");
		}
		return (int)(bits / 8);
	}

	private static int Permission (PdfValue value)
	{
		// Accepts P in signed or unsigned 32-bit form, so -4 and 4294967292 both give -4.
		long raw = Integer(value);
		if (raw is < int.MinValue or > uint.MaxValue) {
			throw new FormatException("PDF Encrypt P is out of range.");
		}
		return unchecked((int)(uint)(raw & 0xFFFFFFFFL));
	}

	/// <summary>
	/// Only finite whole numbers under 1e15 in magnitude pass, so a missing R, which resolves to
	/// PdfNull, throws here.
	/// </summary>
	private static long Integer (PdfValue value) => value is PdfNumber { Value: var number } && double.IsFinite(number) && number == Math.Truncate(number) && Math.Abs(number) < 1e15
		? (long)number
		: throw new FormatException("PDF Encrypt dictionary needs integer V, R, P and Length values.");

	private static byte[] Bytes (PdfValue value, string key) => value is PdfString text
		? text.Bytes
		: throw new FormatException("PDF Encrypt " + key + " must be a string.");
}
