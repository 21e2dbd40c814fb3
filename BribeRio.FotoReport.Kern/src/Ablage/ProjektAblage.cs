/*
 * Stores a whole Projekt as a SQLite database inside a project folder, next to one subfolder for
 * original images and one for previews. Anlegen sets up the folder layout and writes the first
 * state, and Oeffnen finds the database from either the folder or the file and reads it back
 * through Laden. Speichern rewrites every table in one transaction after making sure the schema
 * exists. Laden reads meta first, then originals, images, points, assignments and exports, and
 * only then calls Verbinden. The path helpers resolve files relative to the folder and reject any
 * path that leads outside it.
 */
using System.Data.Common;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Data.Sqlite;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Ablage;

/// <summary>Die Projektablage: ein Ordner mit projekt.fotoreport für die Datenbank und je einem
/// Unterordner für Originale und Vorschauen.</summary>
public sealed class ProjektAblage
{
    /// <summary>
    /// File name of the database. IstProjekt compares against it case-insensitively.
    /// </summary>
    public const string Datenbankname = "projekt.fotoreport";

    /// <summary>Formatstand der Ablage, den dieses Programm schreibt.</summary>
    public const int Formatversion = 2;

    /// <summary>
    /// The same options are used for writing and reading, so the JSON columns round-trip. Enums are
    /// stored as their names rather than numbers, and the output is compact.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        Converters = { new JsonStringEnumConverter() },
        WriteIndented = false,
    };

    /// <summary>
    /// The folder is normalised to a full path, so every derived path and the prefix check in Pfad
    /// work on absolute forms.
    /// </summary>
    private ProjektAblage(string ordner) => Ordner = Path.GetFullPath(ordner);

    /// <summary>Der Projektordner.</summary>
    public string Ordner { get; }

    public string Datenbank => Path.Combine(Ordner, Datenbankname);
    public string OriginaleOrdner => Path.Combine(Ordner, "originale");
    public string VorschauOrdner => Path.Combine(Ordner, "vorschau");

    /// <summary>
    /// A path counts as a project if it is the database file itself or a folder that contains it.
    /// For a file only the name is checked, not the content, so "PROJEKT.FOTOREPORT" also returns
    /// true.
    /// </summary>
    public static bool IstProjekt(string pfad) => File.Exists(pfad)
        ? Path.GetFileName(pfad).Equals(Datenbankname, StringComparison.OrdinalIgnoreCase)
        : File.Exists(Path.Combine(pfad, Datenbankname));

    public static ProjektAblage Anlegen(string ordner, Projekt projekt)
    {
        // A missing folder is allowed and gets created below. An existing folder must be empty, so
        // a new project never shares a folder with other files.
        if (Directory.Exists(ordner) && Directory.EnumerateFileSystemEntries(ordner).Any())
            throw new IOException($"Der Ordner „{ordner}“ ist nicht leer.");
        var ablage = new ProjektAblage(ordner);
        Directory.CreateDirectory(ablage.Ordner);
        Directory.CreateDirectory(ablage.OriginaleOrdner);
        Directory.CreateDirectory(ablage.VorschauOrdner);
        // Speichern also creates the schema, so the new folder holds a complete database as soon
        // as this returns.
        ablage.Speichern(projekt);
        return ablage;
    }

    /// <summary>Öffnet ein Projekt und lädt den ganzen Stand in den Arbeitsspeicher.</summary>
    public static (ProjektAblage Ablage, Projekt Projekt) Oeffnen(string pfad)
    {
        // A file path is replaced by its containing folder. If GetDirectoryName returns null, as
        // it does for a root, the input itself is used.
        var ordner = File.Exists(pfad) ? (Path.GetDirectoryName(Path.GetFullPath(pfad)) ?? pfad) : pfad;
        var ablage = new ProjektAblage(ordner);
        if (!File.Exists(ablage.Datenbank))
            throw new FileNotFoundException("Im Ordner liegt kein FotoReport-Projekt.", ablage.Datenbank);
        // Only the preview folder is recreated when missing; the originals folder is left as it
        // is.
        Directory.CreateDirectory(ablage.VorschauOrdner);
        return (ablage, ablage.Laden());
    }

    private SqliteConnection Verbindung()
    {
        // With pooling off, disposing the connection really closes it, so no pooled handle keeps
        // the database file open afterwards.
        var c = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = Datenbank,
            Pooling = false,
        }.ToString());
        c.Open();
        return c;
    }

    /// <summary>Schreibt den gesamten Stand des Projekts in einer Transaktion in die Ablage.</summary>
    public void Speichern(Projekt p)
    {
        // If anything throws before Commit, disposing the uncommitted transaction rolls it back
        // and the previously saved state stays intact.
        using var c = Verbindung();
        using var t = c.BeginTransaction();
        // The schema is created or upgraded inside the same transaction as the data.
        Schema(c, t);
        // Saving is a full rewrite: all rows are deleted and then reinserted from memory. Objects
        // removed in memory therefore disappear without any deletion tracking.
        Ausfuehren(c, t, "DELETE FROM meta; DELETE FROM berichtswerte; DELETE FROM punkte; DELETE FROM originale; "
            + "DELETE FROM bilder; DELETE FROM zuordnungen; DELETE FROM ausgaben;");
        // Local helper that binds the key to $a and the value to $b.
        void Meta(string a, string b) => Einfuegen(c, t, "INSERT INTO meta VALUES ($a,$b)", a, b);
        Meta("format", Formatversion.ToString(CultureInfo.InvariantCulture));
        Meta("programm", "BribeRio FotoReport");
        Meta("projekt_id", p.Id.ToString());
        Meta("angelegt", p.Angelegt.ToString("o", CultureInfo.InvariantCulture));
        // "gespeichert" and "programm" are written on every save, but Laden does not read them
        // back.
        Meta("gespeichert", DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture));
        Meta("vorlage", VorlagenJson.Schreiben(p.Vorlage, p.VorlagenStand, p.LayoutBeschreibung,
            p.Berichtsfelder));
        Meta("naechste_punktnummer", p.NaechstePunktnummer.ToString(CultureInfo.InvariantCulture));
        Meta("naechste_bildnummer", p.NaechsteBildnummer.ToString(CultureInfo.InvariantCulture));
        Meta("abschlussfrage", p.AbschlussfrageBestaetigt ? "1" : "0");
        // The key is written only when a time is set. Laden treats a missing key as null.
        if (p.AbschlussfrageZeit is { } zeit)
            Meta("abschlussfrage_zeit", zeit.ToString("o", CultureInfo.InvariantCulture));
        Meta("gestaltung", p.Gestaltung.AlsJson(false));
        foreach (var (schluessel, wert) in p.Berichtswerte)
            Einfuegen(c, t, "INSERT INTO berichtswerte VALUES ($a,$b)", schluessel, wert);
        // reihe records each point's list position, so the ORDER BY position in Laden restores the
        // list order independently of the point numbers.
        var reihe = 0;
        foreach (var punkt in p.Punkte)
        {
            // Felder and FehlGruende are stored as JSON text. Laden reads both back as
            // string-to-string dictionaries.
            Einfuegen(c, t, "INSERT INTO punkte (id, nummer, position, titel, interne_notiz, freigegeben, felder, "
                + "fehlgruende, neue_seite) VALUES ($a,$b,$c,$d,$e,$f,$g,$h,$i)",
                punkt.Id.ToString(), punkt.Nummer, reihe++, punkt.Titel, punkt.InterneNotiz,
                punkt.Freigegeben ? 1 : 0,
                JsonSerializer.Serialize(punkt.Felder, Json), JsonSerializer.Serialize(punkt.FehlGruende, Json),
                punkt.NeueSeite ? 1 : 0);
            // The assignment position restarts at zero for each point. Together with punkt_id it
            // forms the table's primary key, so it must stay unique per point.
            var zuordnungsreihe = 0;
            // Bildgroesse.Automatisch is stored as an empty string. When loading, an empty or unknown
            // value falls back to Automatisch.
            foreach (var zuordnung in punkt.Zuordnungen)
                Einfuegen(c, t,
                    "INSERT INTO zuordnungen (punkt_id, position, bild_id, rolle, groesse) VALUES ($a,$b,$c,$d,$e)",
                    punkt.Id.ToString(), zuordnungsreihe++,
                    zuordnung.BildId.ToString(), zuordnung.Rolle,
                    zuordnung.Groesse == Bildgroesse.Automatisch ? "" : zuordnung.Groesse.ToString());
        }
        // Originals are written without a position column, and Laden reads them without ORDER BY.
        // Kamerazeit is stored at whole-second precision with no offset, so fractional seconds are
        // lost.
        foreach (var original in p.Originale)
            Einfuegen(c, t,
                "INSERT INTO originale VALUES ($a,$b,$c,$d,$e,$f,$g,$h,$i,$j,$k,$l,$m,$n,$o,$p)",
                original.Id.ToString(), original.Sha256, original.Dateiname, original.Datei, original.Groesse,
                original.Breite, original.Hoehe, original.ExifOrientierung,
                original.Kamerazeit?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                original.KamerazeitVersatz, original.Kamera, original.HatOrtsdaten ? 1 : 0,
                original.Importzeit.ToString("o", CultureInfo.InvariantCulture), original.Quellpfad,
                original.Format, JsonSerializer.Serialize(original.Schwaerzungen, Json));
        // Gives each image its list position, which Laden uses for ordering.
        var bildReihe = 0;
        foreach (var bild in p.Bilder)
            Einfuegen(c, t, "INSERT INTO bilder VALUES ($a,$b,$c,$d,$e,$f,$g,$h,$i,$j,$k,$l,$m,$n)",
                bild.Id.ToString(), bild.Nummer, bildReihe++, bild.OriginalId.ToString(),
                bild.QuelleBildId?.ToString(), JsonSerializer.Serialize(bild.Ausschnitt, Json), bild.Drehung,
                JsonSerializer.Serialize(bild.Anmerkungen, Json), bild.Kurztext, bild.Langtext, bild.InterneNotiz,
                bild.Freigegeben ? 1 : 0, bild.Ausgeblendet ? 1 : 0,
                bild.AufnahmezeitNachgetragen?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        // Export entries have no position column; Laden orders them by the text of the zeit
        // column.
        foreach (var eintrag in p.Ausgaben)
            Einfuegen(c, t, "INSERT INTO ausgaben VALUES ($a,$b,$c,$d,$e,$f,$g,$h,$i,$j,$k)",
                eintrag.Id.ToString(), eintrag.Zeit.ToString("o", CultureInfo.InvariantCulture), eintrag.Art,
                eintrag.Profil, eintrag.Version, JsonSerializer.Serialize(eintrag.Punkte, Json), eintrag.Datei,
                eintrag.Groesse, eintrag.Sha256, eintrag.Vollstaendig ? 1 : 0, eintrag.Luecken);
        // Only this commit makes the deletes and inserts above visible. Until then the old state
        // stays in the database file.
        t.Commit();
    }

    /// <summary>
    /// Runs one or more parameterless statements inside the given transaction.
    /// </summary>
    private static void Ausfuehren(SqliteConnection c, SqliteTransaction t, string sql)
    {
        using var c0 = c.CreateCommand();
        c0.Transaction = t;
        c0.CommandText = sql;
        c0.ExecuteNonQuery();
    }

    /// <summary>Legt die fehlenden Tabellen an und ergänzt in älteren Ablagen die fehlenden Spalten.</summary>
    private static void Schema(SqliteConnection c, SqliteTransaction t)
    {
        // CREATE TABLE IF NOT EXISTS makes repeated calls harmless and keeps existing rows. Laden
        // reads originale, bilder and ausgaben with SELECT * by column index, so their column
        // order here must not change.
        Ausfuehren(c, t, "CREATE TABLE IF NOT EXISTS meta (schluessel TEXT PRIMARY KEY, wert TEXT NOT NULL);"
            + "CREATE TABLE IF NOT EXISTS berichtswerte (schluessel TEXT PRIMARY KEY, wert TEXT NOT NULL);"
            + "CREATE TABLE IF NOT EXISTS punkte (id TEXT PRIMARY KEY, nummer INTEGER NOT NULL UNIQUE, "
            + "position INTEGER NOT NULL, titel TEXT NOT NULL, interne_notiz TEXT NOT NULL, "
            + "freigegeben INTEGER NOT NULL, felder TEXT NOT NULL, fehlgruende TEXT NOT NULL, "
            + "neue_seite INTEGER NOT NULL DEFAULT 0);"
            + "CREATE TABLE IF NOT EXISTS originale (id TEXT PRIMARY KEY, sha256 TEXT NOT NULL, dateiname TEXT NOT NULL, "
            + "datei TEXT NOT NULL, groesse INTEGER NOT NULL, breite INTEGER NOT NULL, hoehe INTEGER NOT NULL, "
            + "exif INTEGER NOT NULL, kamerazeit TEXT, kamerazeit_versatz TEXT, kamera TEXT, "
            + "ortsdaten INTEGER NOT NULL, importzeit TEXT NOT NULL, quellpfad TEXT NOT NULL, format TEXT NOT NULL, "
            + "schwaerzungen TEXT NOT NULL);"
            + "CREATE TABLE IF NOT EXISTS bilder (id TEXT PRIMARY KEY, nummer INTEGER NOT NULL UNIQUE, "
            + "position INTEGER NOT NULL, original_id TEXT NOT NULL, quelle_bild_id TEXT, "
            + "ausschnitt TEXT NOT NULL, drehung INTEGER NOT NULL, anmerkungen TEXT NOT NULL, "
            + "kurztext TEXT NOT NULL, langtext TEXT NOT NULL, interne_notiz TEXT NOT NULL, "
            + "freigegeben INTEGER NOT NULL, ausgeblendet INTEGER NOT NULL, aufnahmezeit_nachgetragen TEXT);"
            + "CREATE TABLE IF NOT EXISTS zuordnungen (punkt_id TEXT NOT NULL, position INTEGER NOT NULL, "
            + "bild_id TEXT NOT NULL, rolle TEXT NOT NULL, groesse TEXT NOT NULL DEFAULT '', "
            + "PRIMARY KEY (punkt_id, position));"
            + "CREATE TABLE IF NOT EXISTS ausgaben (id TEXT PRIMARY KEY, zeit TEXT NOT NULL, art TEXT NOT NULL, "
            + "profil TEXT NOT NULL, version TEXT NOT NULL, punkte TEXT NOT NULL, datei TEXT NOT NULL, "
            + "groesse INTEGER NOT NULL, sha256 TEXT NOT NULL, vollstaendig INTEGER NOT NULL, "
            + "luecken INTEGER NOT NULL);");
        // Ältere Ablagen erhalten die später hinzugekommenen Spalten ohne Datenverlust.
        if (!HatSpalte(c, t, "punkte", "neue_seite"))
            Ausfuehren(c, t, "ALTER TABLE punkte ADD COLUMN neue_seite INTEGER NOT NULL DEFAULT 0;");
        // Same upgrade for the size column of assignments. Its default of empty string reads back
        // as Automatisch.
        if (!HatSpalte(c, t, "zuordnungen", "groesse"))
            Ausfuehren(c, t, "ALTER TABLE zuordnungen ADD COLUMN groesse TEXT NOT NULL DEFAULT '';");
    }

    private static bool HatSpalte(SqliteConnection c, SqliteTransaction? t, string tabelle, string spalte)
    {
        using var c0 = c.CreateCommand();
        c0.Transaction = t;
        c0.CommandText = "SELECT count(*) FROM pragma_table_info('" + tabelle + "') WHERE name = $s";
        c0.Parameters.AddWithValue("$s", spalte);
        // SQLite returns count(*) as a 64-bit integer, hence the cast to long.
        return (long)c0.ExecuteScalar()! > 0;
    }

    /// <summary>
    /// Binds values by position to $a, $b, $c and so on, so the third value becomes $c. The largest
    /// call here passes 16 values, $a to $p. A null value is bound as DBNull, which stores SQL
    /// NULL.
    /// </summary>
    private static void Einfuegen(SqliteConnection c, SqliteTransaction t, string sql, params object?[] werte)
    {
        using var c0 = c.CreateCommand();
        c0.Transaction = t;
        c0.CommandText = sql;
        for (var i = 0; i < werte.Length; i++)
            c0.Parameters.AddWithValue("$" + (char)('a' + i), werte[i] ?? DBNull.Value);
        c0.ExecuteNonQuery();
    }

    private Projekt Laden()
    {
        using var c = Verbindung();
        var meta = new Dictionary<string, string>(StringComparer.Ordinal);
        Lies(c, "SELECT schluessel, wert FROM meta",
            r => meta[r.GetString(0)] = r.GetString(1));
        // Rejects a database with no format key or with a newer format than Formatversion; older
        // formats are accepted. A non-numeric value makes int.Parse throw.
        if (!meta.TryGetValue("format", out var format) || int.Parse(format, CultureInfo.InvariantCulture)
            > Formatversion)
            throw new InvalidDataException("Das Projekt stammt aus einer neueren Programmfassung oder ist beschädigt.");
        // vorlage, projekt_id, angelegt and both number counters are required. If any is missing,
        // the indexer throws KeyNotFoundException.
        var kopf = VorlagenJson.Lesen(meta["vorlage"]);
        var projekt = new Projekt(kopf.Vorlage, kopf.Stand, kopf.LayoutBeschreibung, kopf.Berichtsfelder)
        {
            Id = Guid.Parse(meta["projekt_id"]),
            Angelegt = DateTimeOffset.Parse(meta["angelegt"], CultureInfo.InvariantCulture),
            NaechstePunktnummer = int.Parse(meta["naechste_punktnummer"], CultureInfo.InvariantCulture),
            NaechsteBildnummer = int.Parse(meta["naechste_bildnummer"], CultureInfo.InvariantCulture),
        };
        Lies(c, "SELECT schluessel, wert FROM berichtswerte",
            r => projekt.SetzeBerichtswert(r.GetString(0), r.GetString(1)));
        // A missing key counts as not confirmed.
        projekt.AbschlussfrageBestaetigt = meta.TryGetValue("abschlussfrage", out var af) && af == "1";
        projekt.AbschlussfrageZeit = meta.TryGetValue("abschlussfrage_zeit", out var afz) ? DateTimeOffset.Parse(afz, CultureInfo.InvariantCulture) : null;
        // The layout settings are optional. Without the key, the Projekt keeps its constructed
        // Gestaltung.
        if (meta.TryGetValue("gestaltung", out var gestaltung))
            projekt.Gestaltung.UebernehmeVon(Berichtsgestaltung.AusJson(gestaltung));
        // Laden never calls Schema, so an older database may still lack these columns. Both checks
        // decide how the queries below are built.
        var punktHatNeueSeite = HatSpalte(c, null, "punkte", "neue_seite");
        var zuordnungHatGroesse = HatSpalte(c, null, "zuordnungen", "groesse");
        // Columns are read by index in CREATE TABLE order, so the schema's column order must match
        // these indices.
        Lies(c, "SELECT * FROM originale", r =>
        {
            var o = new Original
            {
                Id = Guid.Parse(r.GetString(0)),
                Sha256 = r.GetString(1),
                Dateiname = r.GetString(2),
                Datei = r.GetString(3),
                Groesse = r.GetInt64(4),
                Breite = r.GetInt32(5),
                Hoehe = r.GetInt32(6),
                ExifOrientierung = r.GetInt32(7),
                Kamerazeit = r.IsDBNull(8) ? null : DateTime.ParseExact(r.GetString(8), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                KamerazeitVersatz = r.IsDBNull(9) ? null : r.GetString(9),
                Kamera = r.IsDBNull(10) ? null : r.GetString(10),
                HatOrtsdaten = r.GetInt32(11) == 1,
                Importzeit = DateTimeOffset.Parse(r.GetString(12), CultureInfo.InvariantCulture),
                Quellpfad = r.GetString(13),
                Format = r.GetString(14),
                Schwaerzungen = JsonSerializer.Deserialize<List<Schwaerzung>>(r.GetString(15), Json) ?? [],
            };
            projekt.Originale.Add(o);
        });
        // Index 2, the position, is used only for sorting and is not read into the Bild.
        Lies(c, "SELECT * FROM bilder ORDER BY position", r =>
        {
            var b = new Bild
            {
                Id = Guid.Parse(r.GetString(0)),
                Nummer = r.GetInt32(1),
                OriginalId = Guid.Parse(r.GetString(3)),
                QuelleBildId = r.IsDBNull(4) ? null : Guid.Parse(r.GetString(4)),
                Ausschnitt = JsonSerializer.Deserialize<Rechteck>(r.GetString(5), Json),
                Drehung = r.GetInt32(6),
                Anmerkungen = JsonSerializer.Deserialize<List<Anmerkung>>(r.GetString(7), Json) ?? [],
                Kurztext = r.GetString(8),
                Langtext = r.GetString(9),
                InterneNotiz = r.GetString(10),
                Freigegeben = r.GetInt32(11) == 1,
                Ausgeblendet = r.GetInt32(12) == 1,
                AufnahmezeitNachgetragen = r.IsDBNull(13) ? null : DateTime.ParseExact(r.GetString(13), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
            };
            projekt.Bilder.Add(b);
        });
        // When neue_seite is missing, the constant 0 is selected instead, so index 8 always exists
        // and yields false.
        Lies(c, "SELECT id, nummer, position, titel, interne_notiz, freigegeben, felder, fehlgruende" + (punktHatNeueSeite ? ", neue_seite" : ", 0") + " FROM punkte ORDER BY position", r =>
        {
            var punkt = new Punkt { Id = Guid.Parse(r.GetString(0)), Nummer = r.GetInt32(1), Titel = r.GetString(3), InterneNotiz = r.GetString(4), Freigegeben = r.GetInt32(5) == 1 };
            foreach (var (k, v) in JsonSerializer.Deserialize<Dictionary<string, string>>(r.GetString(6), Json) ?? [])
                punkt.SetzeWert(k, v);
            foreach (var (k, v) in JsonSerializer.Deserialize<Dictionary<string, string>>(r.GetString(7), Json) ?? [])
                punkt.SetzeFehlGrund(k, v);
            punkt.NeueSeite = r.GetInt32(8) == 1;
            projekt.Punkte.Add(punkt);
        });
        // Sorting by punkt_id and then position appends each point's assignments in saved order.
        // If a row names a point that is not loaded, Punkt returns null and the row is skipped.
        Lies(c, "SELECT punkt_id, bild_id, rolle" + (zuordnungHatGroesse ? ", groesse" : ", ''") + " FROM zuordnungen ORDER BY punkt_id, position", r =>
        {
            var punkt = projekt.Punkt(Guid.Parse(r.GetString(0)));
            // An empty or unrecognised value falls back to Automatisch, matching how Speichern
            // stores it.
            var groesse = Enum.TryParse<Bildgroesse>(r.GetString(3), out var g) ? g : Bildgroesse.Automatisch;
            punkt?.Zuordnungen.Add(new Zuordnung(Guid.Parse(r.GetString(1)), r.GetString(2), groesse));
        });
        Lies(c, "SELECT * FROM ausgaben ORDER BY zeit", r => projekt.Ausgaben.Add(new AusgabeEintrag(
            Guid.Parse(r.GetString(0)), DateTimeOffset.Parse(r.GetString(1), CultureInfo.InvariantCulture), r.GetString(2), r.GetString(3), r.GetString(4),
            JsonSerializer.Deserialize<List<int>>(r.GetString(5), Json) ?? [], r.GetString(6), r.GetInt64(7),
            r.GetString(8), r.GetInt32(9) == 1, r.GetInt32(10))));
        // The next number is always above every loaded number. For example, a stored counter of 5
        // with points numbered up to 7 gives 8. With no points it stays the stored value, but at
        // least 1.
        projekt.NaechstePunktnummer = Math.Max(projekt.NaechstePunktnummer,
            projekt.Punkte.Select(x => x.Nummer).DefaultIfEmpty(0).Max() + 1);
        projekt.NaechsteBildnummer = Math.Max(projekt.NaechsteBildnummer,
            projekt.Bilder.Select(x => x.Nummer).DefaultIfEmpty(0).Max() + 1);
        // Called only after every collection has been filled.
        projekt.Verbinden();
        return projekt;
    }

    /// <summary>
    /// Runs a query without a transaction and calls zeile once per row. The reader is disposed when
    /// the loop ends.
    /// </summary>
    private static void Lies(SqliteConnection c, string sql, Action<SqliteDataReader> zeile)
    {
        using var c0 = c.CreateCommand();
        c0.CommandText = sql;
        using var r = c0.ExecuteReader();
        while (r.Read())
            zeile(r);
    }

    /// <summary>
    /// Combines the stored relative path with the folder and resolves ".." segments. Because
    /// Path.Combine returns an absolute Datei unchanged, absolute paths pass through the same
    /// check.
    /// </summary>
    public string Pfad(Original o)
    {
        var pfad = Path.GetFullPath(Path.Combine(Ordner, o.Datei));
        // The trailing separator keeps a sibling folder from passing the check. With Ordner
        // "/a/p", the path "/a/p2/x.jpg" does not start with "/a/p/".
        var basis = Path.EndsInDirectorySeparator(Ordner) ? Ordner : Ordner + Path.DirectorySeparatorChar;
        // The comparison is ordinal and case-sensitive. For example, Datei "../q/x.jpg" resolves
        // to "/a/q/x.jpg" and throws.
        if (!pfad.StartsWith(basis, StringComparison.Ordinal))
            throw new InvalidDataException($"Die Datei „{o.Datei}“ liegt außerhalb des Projektordners.");
        return pfad;
    }

    /// <summary>
    /// Reads the whole file into memory. Pfad throws first if the path leaves the folder.
    /// </summary>
    public byte[] LiesOriginal(Original o) => File.ReadAllBytes(Pfad(o));

    /// <summary>Entspricht die Datei noch dem Fingerabdruck?</summary>
    public bool OriginalUnveraendert(Original o)
    {
        // A missing file counts as changed.
        var pfad = Pfad(o);
        if (!File.Exists(pfad))
            return false;
        using var lese = File.OpenRead(pfad);
        // The hash becomes lowercase hex and is compared exactly with the stored Sha256 text.
        return Convert.ToHexStringLower(SHA256.HashData(lese)) == o.Sha256;
    }

    public string Vorschaupfad(Original o, bool gross)
    {
        // The name is the Id as 32 hex digits without hyphens, followed by "g" for the large
        // preview or "k" for the small one.
        return Path.Combine(VorschauOrdner, $"{o.Id:N}-{(gross ? "g" : "k")}.jpg");
    }

    public void LoescheOriginalDateien(Original o)
    {
        // Pfad runs while the array is built, so a path outside the folder throws before any file
        // is deleted. Files that do not exist are skipped.
        foreach (var pfad in new[] { Pfad(o), Vorschaupfad(o, true), Vorschaupfad(o, false) })
            if (File.Exists(pfad))
                File.Delete(pfad);
    }
}
