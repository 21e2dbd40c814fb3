using System.Security.Cryptography;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Import;

/// <summary>Eine Zeile des Ergebnisses einer Bilder-Übernahme.</summary>
/// <param name="Quelle">Quellpfad.</param>
/// <param name="Art">Ursache bzw. Ausgang.</param>
/// <param name="Meldung">Kurzer Satz, der sagt, was war.</param>
public sealed record ImportZeile(string Quelle, ImportArt Art, string Meldung)
{
	/// <summary>Verweis auf das übernommene Bild.</summary>
	public Bild? Bild { get; set; }

	/// <summary>Dateiname aus der Quelle (Kurzdarstellung).</summary>
	public string Dateiname => Path.GetFileName(Quelle);

	/// <summary>Ist das Bild nach der Übernahme im Projekt?</summary>
	public bool IstUebernommen => Art is ImportArt.Uebernommen or ImportArt.GleicherNameAndererInhalt;
}

/// <summary>
/// Ergebnis der Bilder-Übernahme. Jede Eingangsdatei ist hier mit Ausgang und
/// Grund vertreten.
/// </summary>
public sealed class ImportBericht
{
	/// <summary>Zeilen, in der Reihenfolge der Eingangsdateien.</summary>
	public List<ImportZeile> Zeilen { get; } = new();

	/// <summary>Übernommene Bilder (inkl. gleicher Name/anderer Inhalt).</summary>
	public int Uebernommen => Zeilen.Count(z => z.IstUebernommen);

	/// <summary>Dubletten.</summary>
	public int Dubletten => Zeilen.Count(z => z.Art == ImportArt.Dublette);

	/// <summary>Nicht lesbare Dateien.</summary>
	public int Unlesbar => Zeilen.Count(z => z.Art == ImportArt.Unlesbar);

	/// <summary>Übernommene mit gleichem Namen, anderem Inhalt.</summary>
	public int GleicheNamen => Zeilen.Count(z => z.Art == ImportArt.GleicherNameAndererInhalt);

	/// <summary>Formate, die erst in späteren Fassungen übernommen werden.</summary>
	public int FormatFolgt => Zeilen.Count(z => z.Art == ImportArt.FormatFolgt);

	/// <summary>Übersprungene Dateien, die keine Bilder sind.</summary>
	public int Uebersprungen => Zeilen.Count(z => z.Art == ImportArt.Uebersprungen);

	/// <summary>Wurde die Übernahme abgebrochen?</summary>
	public bool Abgebrochen { get; set; }

	/// <summary>Kurze Auftaktzeile für Dialog und Statuszeile.</summary>
	public string Kurzfassung => Zusammenfassung();

	/// <summary>Ein Satz, der sagt, was beim Übernehmen war.</summary>
	public string Zusammenfassung()
	{
		// The count of taken images always appears, even when it is 0.
		List<string> teile = new() { $"{Uebernommen} übernommen" };
		if (GleicheNamen > 0)
			teile.Add($"{GleicheNamen} mit gleichem Namen, anderem Inhalt");
		if (Dubletten > 0)
			teile.Add($"{Dubletten} {(Dubletten == 1 ? "Dublette" : "Dubletten")} nicht doppelt übernommen");
		if (Unlesbar > 0)
			teile.Add($"{Unlesbar} nicht lesbar");
		if (FormatFolgt > 0)
			teile.Add($"{FormatFolgt} im Format noch nicht unterstützt");
		if (Abgebrochen)
			teile.Add("abgebrochen");

		// For example: "3 übernommen · 1 Dublette nicht doppelt übernommen".
		return string.Join(" · ", teile);
	}
}

/// <summary>Übernimmt Bilder in ein Projekt: fremde hinein, mit Prüfung und Bericht.</summary>
public sealed class BildImport
{
	/// <summary>Vorbereitete Originale mit ihrer Berichtszeile, in der Reihenfolge der Prüfung.</summary>
	private readonly List<(Original Original, ImportZeile Zeile)> _neu = new();

	/// <summary>Bericht der letzten Übernahme.</summary>
	public ImportBericht Bericht { get; } = new();

	/// <summary>
	/// Dateiliste aus ausgewählten Pfaden: Ordner werden tief durchsucht und nur
	/// Bilddateien genommen, Dateien direkt übernommen. HEIC zählt mit (Ergebnis „folgt",
	/// gemeldet statt übersprungen).
	/// </summary>
	/// <param name="pfade">Dateien oder Ordner.</param>
	public static List<string> SammleDateien(IEnumerable<string> pfade)
	{
		List<string> dateien = new();
		foreach (string pfad in pfade)
		{
			if (Directory.Exists(pfad))
			{
				// Hidden, system and inaccessible entries are skipped, and only known image
				// formats are taken from folders. Files named directly are always listed; Eine
				// marks non-images as skipped.
				IEnumerable<string> gefunden = Directory.EnumerateFiles(pfad, "*", new EnumerationOptions
				{
					RecurseSubdirectories = true,
					IgnoreInaccessible = true,
					AttributesToSkip = FileAttributes.Hidden | FileAttributes.System
				}).Where(d => BildLeser.IstUnterstuetzt(d) || BildLeser.IstSpaeterFormat(d));
				dateien.AddRange(gefunden.OrderBy(d => d, StringComparer.CurrentCultureIgnoreCase));
			}
			else if (File.Exists(pfad)) dateien.Add(pfad);
		}
		// The comparison ignores case and keeps the first occurrence. Folder contents are sorted
		// per folder, and the order of the given paths is kept.
		return dateien.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
	}

	/// <summary>
	/// Bereitet die Übernahme vor: liest, prüft, kopiert und schreibt die Vorschau, legt
	/// aber noch nicht ins Projekt. <see cref="Uebernehmen"/> zieht sie ein.
	/// Vorschau und Bericht sind sofort da.
	/// </summary>
	/// <param name="projekt">Ziel (wird geprüft, aber noch nicht verändert).</param>
	/// <param name="ablage">Ablage des offenen Projekts.</param>
	/// <param name="dateien">Quelldateien.</param>
	/// <param name="fortschritt">Wird je Datei mit (Schritt, Gesamt, Dateiname) gemeldet.</param>
	/// <param name="abbruch">Abbruch-Token.</param>
	public void Vorbereiten(Projekt projekt, ProjektAblage ablage, IReadOnlyList<string> dateien,
		IProgress<(int Schritt, int Gesamt, string Name)>? fortschritt = null, CancellationToken abbruch = default)
	{
		Dictionary<string, string> nachHash = new(StringComparer.Ordinal);
		foreach (Original o in projekt.Originale)
		{
			// TryAdd keeps the first original per hash. The label prefers the Kennung of its
			// non-detail image.
			Bild? b = projekt.Bilder.FirstOrDefault(x => x.OriginalId == o.Id && !x.IstDetail);
			nachHash.TryAdd(o.Sha256, (b != null ? b.Kennung + " („" + o.Dateiname + "“)" : "„" + o.Dateiname + "“"));
		}
		Dictionary<string, string> nachName = new(StringComparer.OrdinalIgnoreCase);
		foreach (Original o in projekt.Originale)
		{
			Bild? b = projekt.Bilder.FirstOrDefault(x => x.OriginalId == o.Id && !x.IstDetail);
			nachName.TryAdd(o.Dateiname, b?.Kennung ?? o.Dateiname);
		}

		// Eine writes into both folders, so they must exist before the loop.
		Directory.CreateDirectory(ablage.OriginaleOrdner);
		Directory.CreateDirectory(ablage.VorschauOrdner);

		for (int i = 0; i < dateien.Count; i++)
		{
			// Cancellation is checked before each file. Files after the break get no row in the
			// report.
			if (abbruch.IsCancellationRequested)
			{
				Bericht.Abgebrochen = true;
				break;
			}
			string quelle = dateien[i];
			// Progress is reported before the file is processed, with a zero-based step. The final
			// report after the loop gives Gesamt of Gesamt.
			fortschritt?.Report((i, dateien.Count, Path.GetFileName(quelle)));
			Bericht.Zeilen.Add(Eine(quelle, ablage, nachHash, nachName));
		}
		fortschritt?.Report((dateien.Count, dateien.Count, ""));
	}

	/// <summary>Eine Datei prüfen und, wenn sie taugt, für die Übernahme vorbereiten.</summary>
	private ImportZeile Eine(string quelle, ProjektAblage ablage, Dictionary<string, string> nachHash, Dictionary<string, string> nachName)
	{
		string dateiname = Path.GetFileName(quelle);
		if (!BildLeser.IstUnterstuetzt(quelle))
		{
			return BildLeser.IstSpaeterFormat(quelle)
				? new ImportZeile(quelle, ImportArt.FormatFolgt,
					Path.GetExtension(quelle).TrimStart('.').ToUpperInvariant() + " wird in dieser Fassung noch nicht übernommen (JPG und PNG gehen).")
				: new ImportZeile(quelle, ImportArt.Uebersprungen, "Keine Bilddatei.");
		}

		byte[] daten;
		try
		{
			daten = File.ReadAllBytes(quelle);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			return new ImportZeile(quelle, ImportArt.Unlesbar, "Datei lässt sich nicht öffnen: " + ex.Message);
		}

		// Lowercase hex, compared with an ordinal comparer, so stored Sha256 values must use the
		// same form.
		string hash = Convert.ToHexStringLower(SHA256.HashData(daten));
		if (nachHash.TryGetValue(hash, out string? schon))
			return new ImportZeile(quelle, ImportArt.Dublette, "Gleicher Inhalt wie " + schon + " – nicht doppelt übernommen.");

		BildDaten rohdaten;
		byte[] vorschau, vorschau1600;
		try
		{
			rohdaten = BildLeser.Lies(daten);
			vorschau = Bildzugriff.ErzeugeVorschau(daten, rohdaten.Orientierung, Bildzugriff.Klein);
			// The large preview is only rendered when the longer side exceeds 400. Otherwise the
			// 400 bytes are reused, so both files are identical.
			vorschau1600 = Math.Max(rohdaten.Breite, rohdaten.Hoehe) > Bildzugriff.Klein
				? Bildzugriff.ErzeugeVorschau(daten, rohdaten.Orientierung, Bildzugriff.Gross)
				: vorschau;
			// A truncated file can still decode and yield previews. It is rejected here anyway,
			// and nothing has been written yet.
			if (IstAbgeschnitten(daten, rohdaten.Format))
				throw new FormatException("Die Datei ist unvollständig (Dateiende fehlt).");
		}
		catch (Exception ex) when (ex is FormatException or NotSupportedException or IOException or ArgumentException
			or InvalidOperationException or OverflowException or System.Runtime.InteropServices.COMException)
		{
			return new ImportZeile(quelle, ImportArt.Unlesbar, "Bild lässt sich nicht lesen: " + ex.Message);
		}

		Guid id = Guid.NewGuid();
		// Every format other than PNG is stored with the .jpg extension.
		string endung = rohdaten.Format == "PNG" ? ".png" : ".jpg";
		string relativ = Path.Combine("originale", id.ToString("N") + endung);
		string ziel = Path.Combine(ablage.Ordner, relativ);
		File.WriteAllBytes(ziel, daten);
		// The copy is read back and hashed again. Only a byte-identical copy becomes an Original;
		// a mismatch deletes it and the row counts as unreadable.
		if (Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(ziel))) != hash)
		{
			File.Delete(ziel);
			return new ImportZeile(quelle, ImportArt.Unlesbar, "Die Kopie ins Projekt stimmt nicht mit der Quelle überein.");
		}

		Original original = new()
		{
			Id = id,
			Sha256 = hash,
			Dateiname = dateiname,
			Datei = relativ.Replace('\\', '/'),
			Groesse = daten.Length,
			Breite = rohdaten.Breite,
			Hoehe = rohdaten.Hoehe,
			ExifOrientierung = rohdaten.Orientierung,
			Kamerazeit = rohdaten.Kamerazeit,
			KamerazeitVersatz = rohdaten.Versatz,
			Kamera = rohdaten.Kamera,
			HatOrtsdaten = rohdaten.HatOrtsdaten,
			Importzeit = DateTimeOffset.Now,
			Quellpfad = quelle,
			Format = rohdaten.Format
		};
		File.WriteAllBytes(ablage.Vorschaupfad(original, false), vorschau);
		File.WriteAllBytes(ablage.Vorschaupfad(original, true), vorschau1600);

		ImportZeile zeile;
		if (nachName.TryGetValue(dateiname, out string? gleich))
		{
			zeile = new ImportZeile(quelle, ImportArt.GleicherNameAndererInhalt,
				"Gleicher Dateiname wie " + gleich + ", aber anderer Inhalt – als eigenes Bild übernommen.");
		}
		else
		{
			zeile = new ImportZeile(quelle, ImportArt.Uebernommen,
				rohdaten.Orientierung is 1 ? "Übernommen." : "Übernommen, nach EXIF-Angabe gedreht.");
		}
		// This overwrites the project label, so a second copy later in the same batch is reported
		// as a duplicate of this file.
		nachHash[hash] = "„" + dateiname + "“ aus diesem Import";
		// TryAdd keeps an existing project label. A second same-named file in this batch reports
		// this file's name.
		nachName.TryAdd(dateiname, dateiname);

		_neu.Add((original, zeile));
		return zeile;
	}

	/// <summary>
	/// Fehlt JPEG oder PNG das Dateiende (Ende-Marke bzw. IEND)?
	/// </summary>
	internal static bool IstAbgeschnitten(byte[] d, string format)
	{
		if (format == "JPEG")
		{
			// Ende-Marke FF D9 in den letzten 4096 Bytes; fehlt sie, fehlt das Ende.
			for (int i = Math.Max(2, d.Length - 4096); i <= d.Length - 2; i++)
				if (d[i] == 0xFF && d[i + 1] == 0xD9) return false;
			return true;
		}
		// Only the last 64 bytes are searched for IEND, so an IEND chunk followed by more trailing
		// data is reported as truncated.
		if (format == "PNG" && d.AsSpan(Math.Max(0, d.Length - 64)).IndexOf("IEND"u8) < 0) return true;
		return false;
	}

	/// <summary>
	/// Zieht die vorbereiteten Bilder ins Projekt. Ein Original, dessen Inhalt schon
	/// im Projekt ist, wird nicht noch einmal eingetragen.
	/// </summary>
	/// <param name="projekt">Ziel.</param>
	public List<Bild> Uebernehmen(Projekt projekt)
	{
		List<Bild> neu = new();
		foreach ((Original original, ImportZeile zeile) in _neu)
		{
			// The project may have changed since preparation, so the hash is checked again. A
			// skipped entry leaves its row's Bild null.
			if (!projekt.Originale.Any(o => o.Sha256 == original.Sha256))
			{
				projekt.Originale.Add(original);
				Bild bild = projekt.NeuesBild(original);
				zeile.Bild = bild;
				neu.Add(bild);
			}
		}
		// Clearing makes a second call return an empty list instead of adding the same originals
		// twice.
		_neu.Clear();
		return neu;
	}
}
