/*
 * Runs the main window off-screen through a scripted tour of a sample project and saves PNG
 * screenshots, plus PDF files and PNG images of selected PDF pages, into a target folder. Starten
 * builds sample data in a temporary folder, loads it into the main view model, then steps through
 * navigation, the image editor, output, styling, the template editor, import and a sample project.
 * Each step waits through Warten or one of its wrappers (NavKlick, Ausgabe, Muster, Bereit), which
 * poll view model state while yielding to the dispatcher so bindings and background results keep
 * flowing on the UI thread. Captures go through Rendern and Png: Speichern writes factor 1 and
 * factor 2 images, Szene only the doubled one with a "szene-" prefix. Any exception is printed and
 * turns into exit code 1, and the finally block closes the editor, tries to delete the temp folder
 * and shuts the application down with that code.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BribeRio.FotoReport.App.ViewModels;
using BribeRio.FotoReport.Kern;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Muster;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App;

/// <summary>
/// Macht die Bildschirmfotos und Beispielseiten: Das Hauptfenster wird mit einem
/// Musterprojekt durch Ansichten, Bildeditor, Ausgabe, Gestaltung, Vorlageneditor und
/// Import geführt; die Aufnahmen und PDF-Seiten landen als Dateien im Zielordner.
/// </summary>
internal static class Bildschirmfotos
{
    /// <param name="fenster">Hauptfenster, wird außerhalb des sichtbaren Bildschirms geöffnet.</param>
    /// <param name="haupt">Das Haupt-Viewmodel des Fensters.</param>
    /// <param name="ziel">Ordner, in den die Bilder und PDF-Dateien geschrieben werden.</param>
    public static async void Starten(MainWindow fenster, HauptVM haupt, string ziel)
    {
        // The temp folder name ends in the first eight hex digits of a new GUID ("N" format has no
        // hyphens), so each run gets its own folder with high probability; every generated file
        // below lives under it.
        var temp = Path.Combine(Path.GetTempPath(), "BribeRio FotoReport Bilder " +
            Guid.NewGuid().ToString("N")[..8]);
        // Stays 0 unless the catch block sets 1; the finally block passes it to Shutdown as the
        // process exit code.
        var code = 0;
        try
        {
            Directory.CreateDirectory(ziel);

            // Ohne Aktivierung und links außerhalb des sichtbaren Bildschirms öffnen.
            fenster.ShowInTaskbar = false;
            fenster.ShowActivated = false;
            fenster.WindowStartupLocation = WindowStartupLocation.Manual;
            fenster.Width = 1600;
            fenster.Height = 1000;
            // With the virtual screen starting at 0, Left becomes 0 − 1600 − 400 = −2000, so the
            // window's right edge sits 400 pixels left of every monitor.
            fenster.Left = SystemParameters.VirtualScreenLeft - fenster.Width - 400;
            fenster.Top = SystemParameters.VirtualScreenTop;
            // The window is shown so its content gets real layout sizes, which Rendern reads
            // through ActualWidth and ActualHeight.
            fenster.Show();

            // File creation runs on a pool thread; each await resumes in the calling context
            // before the view models are touched.
            var (ablage, p) = await Task.Run(() =>
                Musterprojekt.KanalAnlegen(Path.Combine(temp, "Kanalreinigung Musterstraße"),
                    Path.Combine(temp, "kamera")));
            var muster = await Task.Run(() =>
                Musterlayouts.Anlegen(Path.Combine(temp, "layouts")));
            haupt.Firma = Musterprojekt.Firma();
            // The recent list is rebuilt to hold exactly the sample project folder and one folder
            // per sample layout, then the recents view model is refreshed from it.
            haupt.Einstellungen.Zuletzt.Clear();
            haupt.Einstellungen.Zuletzt.Add(ablage.Ordner);
            foreach (var m in muster) haupt.Einstellungen.Zuletzt.Add(m.Ablage.Ordner);
            haupt.Zuletzt.Aktualisieren();
            haupt.ZeigeStartCommand.Execute(null);

            // --- Start und Navigation ------------------------------
            await Warten(800);
            Speichern(fenster, ziel, "app-start");
            // NavKlick throws if the expected page is not reached, which ends the whole run
            // through the catch block with code 1.
            await NavKlick(fenster, haupt, NavZiel.Oeffnen, a => a is ZuletztVM);
            Speichern(fenster, ziel, "app-zuletzt");
            await NavKlick(fenster, haupt, NavZiel.Beispiele, a => a is BeispieleVM);
            Szene(fenster, ziel, "beispiele-alle");
            // The title picks one entry among several that share NavZiel.Bereich.
            await NavKlick(fenster, haupt, NavZiel.Bereich, a =>
                a is StartVM v && v.GewaehlterBereich?.Titel == "Kanalservice", "Kanalservice");
            Szene(fenster, ziel, "bereich");
            await NavKlick(fenster, haupt, NavZiel.NeuerBericht, a =>
                a is StartVM v && v.GewaehlterBereich?.IstAlle == true);

            // Opens the sample project directly; the following lines rely on Editor being set
            // afterwards and on the editor listing at least three points.
            haupt.Oeffne(ablage, p);
            var editor = haupt.Editor!;

            editor.GewaehlterPunkt = editor.Punkte[1];
            await Bereit(editor);
            Speichern(fenster, ziel, "app-editor");

            editor.GewaehlterPunkt = editor.Punkte[0];
            // Selects the image of the first assignment of the model's first point, resolved from
            // its id to the editor's image view model.
            editor.GewaehltesBild = editor.BildVon(p.Punkte[0].Zuordnungen[0].BildId);
            await Bereit(editor);
            Speichern(fenster, ziel, "app-vergleich");

            // --- Bildeditor: Markierung, Detail, Schwärzung --------
            await BildEditorFoto(1, "B-006", Werkzeug.Pfeil,
                (b, _) => b.Anmerkungen.FirstOrDefault(a => a.Art == AnmerkungsArt.Pfeil)?.Id,
                "app-markieren");

            await BildEditorFoto(0, "B-004", Werkzeug.Detail,
                (b, _) => b.Anmerkungen.FirstOrDefault(a => a.Art == AnmerkungsArt.Detail)?.Id,
                "detail", true);

            // This selector reads redactions from the Original rather than annotations from the
            // Bild.
            await BildEditorFoto(2, "B-002", Werkzeug.Schwaerzen,
                (_, o) => o.Schwaerzungen.FirstOrDefault()?.Id, "schwaerzen", true);

            // --- Ausgabe ------------------------------------------
            await NavKlick(fenster, haupt, NavZiel.Ausgabe, a => a is AusgabeVM);
            // The cast holds because NavKlick has already verified that the current page is an
            // AusgabeVM.
            var ausgabe = (AusgabeVM)haupt.Aktuell!;
            await Ausgabe(ausgabe);
            Speichern(fenster, ziel, "app-ausgabe");

            // First result, generated with whatever output type the page started with; its PDF and
            // every page as bericht-seite-N.png are saved.
            var kunde = ausgabe.Ergebnis!;
            File.WriteAllBytes(Path.Combine(ziel, "musterbericht-fotoreport.pdf"), kunde.Pdf.Pdf);
            await Seiten(kunde.Pdf.Pdf, ziel, "bericht-seite", Enumerable.Range(1, kunde.Pdf.Seiten));
            // The page of the first "Bild" entry is saved once under the fixed name
            // layout-paar.png because einzeln is true.
            var bild1 = kunde.Pdf.Eintraege.First(e => e.Art == "Bild").Seite;
            await Seiten(kunde.Pdf.Pdf, ziel, "layout-paar", [bild1], true);

            // Ausgabe's wait condition also holds for an earlier result if generation has not yet
            // cleared it, so its initial 400 ms pause matters here.
            ausgabe.Art = AusgabeArt.Intern;
            await Ausgabe(ausgabe);
            ZurSeite(fenster, 2);
            await Warten(500);
            Szene(fenster, ziel, "intern");
            await Seiten(ausgabe.Ergebnis!.Pdf.Pdf, ziel, "intern-seite", [2]);

            ausgabe.Art = AusgabeArt.Auszug;
            // Exactly the points whose Kennung is "P-02" stay selected, all others are deselected.
            foreach (var a in ausgabe.Auswahl) a.Gewaehlt = a.Punkt.Kennung == "P-02";
            await Ausgabe(ausgabe);
            ZurSeite(fenster, 1);
            await Warten(400);
            Szene(fenster, ziel, "auszug");

            // --- Gestaltung ---------------------------------------
            ausgabe.Art = AusgabeArt.Kunde;
            // g is the project's own styling object, so these changes alter p and are undone
            // further down.
            var g = p.Gestaltung;
            g.Deckblatt = true;
            g.Dokumentart = "Abnahmeprotokoll";
            g.Einleitung = "Die Reinigung der Haltungen H 12 und H 13 erfolgte am 03.12.2026 nach Auftrag AU-0001 (Muster). Die Bilder zeigen dieselben Stationen vor und nach der Reinigung.";
            g.Schlusstext = "Die Haltungen sind gereinigt. Für Rückfragen steht die Bauleitung zur Verfügung.";
            g.Unterschrift = true;
            g.UnterschriftRechts = "Unterschrift Auftraggeber";
            await ausgabe.Erzeugen();
            await Ausgabe(ausgabe);
            File.WriteAllBytes(Path.Combine(ziel, "gestaltung-deckblatt.pdf"), ausgabe.Ergebnis!.Pdf.Pdf);
            await Seiten(ausgabe.Ergebnis!.Pdf.Pdf, ziel, "gestaltung-seite",
                Enumerable.Range(1, ausgabe.Ergebnis!.Pdf.Seiten));

            ausgabe.Reiter = 1;
            var bild = ausgabe.Ergebnis!.Pdf.Eintraege.First(e => e.Art == "Bild" && e.Kennung == "B-005");
            // The click goes to the image's horizontal centre, 20 units below its top edge; with X
            // = 50 and Breite = 200 that is x = 150.
            ausgabe.Waehle(bild.Seite, bild.X + bild.Breite / 2, bild.Y + 20);
            ausgabe.VorschauAuswahl.Groesse = Bildgroesse.Ganz;
            await ausgabe.Erzeugen();
            await Ausgabe(ausgabe);
            // The page is looked up again in the new result instead of reusing bild.Seite, as the
            // size change was applied before regenerating.
            ZurSeite(fenster, ausgabe.Ergebnis!.Pdf.Eintraege.First(e => e.Art == "Bild" && e.Kennung == "B-005").Seite);
            await Warten(500);
            Speichern(fenster, ziel, "app-gestaltung");
            Szene(fenster, ziel, "gestaltung");

            // Reiter selects a tab of the output page; this method uses indices 0 to 3 and ends on
            // 0.
            ausgabe.Reiter = 3;
            ZurSeite(fenster, 1);
            await Warten(500);
            Szene(fenster, ziel, "texte");
            ausgabe.Reiter = 2;
            await Warten(400);
            Szene(fenster, ziel, "inhalt");

            // Auswahl, Bildgröße und Gestaltung zurücksetzen.
            ausgabe.AuswahlAufhebenCommand.Execute(null);
            // Single throws unless exactly one image has Kennung "B-005" and exactly one
            // assignment of the first point refers to it.
            p.Punkte[0].Zuordnungen.Single(z => z.BildId == p.Bilder.Single(b => b.Kennung is "B-005").Id)
                .Groesse = Bildgroesse.Automatisch;
            // Copying from a freshly constructed styling object replaces the cover page, texts and
            // signature settings made above.
            g.UebernehmeVon(new());
            ausgabe.Reiter = 0;
            await ausgabe.Erzeugen();

            // --- Firma und Vorlagen -------------------------------
            await NavKlick(fenster, haupt, NavZiel.Firma, a => a is FirmaVM);
            await Warten(300);
            Szene(fenster, ziel, "firma");

            await NavKlick(fenster, haupt, NavZiel.Bericht, a => a is EditorVM);
            haupt.ZeigeStartCommand.Execute(null);

            haupt.VorlageBearbeiten(VorlagenKatalog.Standard.Hole("maengel"));
            var ve = (VorlageEditorVM)haupt.Aktuell!;
            ve.Name = "Mängelbegehung mit Gewerk";
            // First throws if no building block is named "Seriennummer"; the new field created
            // from it is then edited through GewaehltesFeld.
            ve.FeldBaustein = ve.FeldBausteine.First(w => w.Wert.Bezeichnung == "Seriennummer");
            ve.FeldNeuCommand.Execute(null);
            var e = ve.GewaehltesFeld!;
            e.Bezeichnung = "Gewerk";
            e.Typ = Werttyp.Auswahl;
            // One choice per line, five choices in all.
            e.WerteText = "Elektro\nSanitär\nHeizung\nMaler\nTrockenbau";
            e.Pflicht = true;
            e.Hilfe = "Wer den Mangel beheben soll";
            await Muster(ve);
            Speichern(fenster, ziel, "app-vorlageneditor");
            Szene(fenster, ziel, "vorlageneditor");

            // Indices 2 and 4 require the template editor to list at least five sections and at
            // least one role.
            ve.GewaehlterAbschnitt = ve.Abschnitte[2];
            ve.GewaehlteRolle = ve.Rollen[0];
            ve.Rollen[0].Hinweis = "Raum mit Türrahmen als Bezug, der Mangel ist erkennbar";
            await Muster(ve);
            Szene(fenster, ziel, "vorlage-aufnahmen");

            ve.GewaehlterAbschnitt = ve.Abschnitte[4];
            ve.G.Deckblatt = true;
            ve.G.Dokumentart = "Mängelbericht";
            ve.G.Unterschrift = true;
            await Muster(ve);
            Szene(fenster, ziel, "vorlage-gestaltung");

            // The edited template is saved before returning, and the "eigene" area below is
            // selected afterwards.
            ve.SpeichernCommand.Execute(null);
            ve.ZurueckCommand.Execute(null);

            haupt.Start.GewaehlterBereich = haupt.Start.Bereiche.First(b => b.NurEigene);
            await Warten(600);
            Szene(fenster, ziel, "eigene-vorlagen");

            haupt.Start.GewaehlterBereich = haupt.Start.Bereiche[0];
            haupt.Start.GewaehlteVorlage = haupt.Start.Vorlagen.First(v => v.Vorlage.Id == "kanalreinigung");
            await Warten(600);
            Szene(fenster, ziel, "beispiele");

            // --- Import und Lückenerkennung -----------------------
            haupt.ZeigeEditor();
            editor.GewaehlterPunkt = editor.Punkte[1];
            // The import files are written on a pool thread into a subfolder of temp, next to the
            // camera folder that Nachtrag copies from.
            var nachtrag = Path.Combine(temp, "Nachtrag");
            Directory.CreateDirectory(nachtrag);
            var dateien = await Task.Run(() => Nachtrag(nachtrag, Path.Combine(temp, "kamera")));
            await editor.Importieren(dateien);
            await Bereit(editor);
            Szene(fenster, ziel, "import");
            editor.ImportberichtSchliessenCommand.Execute(null);
            haupt.MeldungSchliessenCommand.Execute(null);

            // Dem zweiten Punkt fehlt danach das Nachher-Bild, mit Begründung.
            var zweiterPunkt = editor.Punkte[1];
            // Single throws unless the second point has exactly one "nachher" assignment and
            // exactly one "nachher" role; Pruefen then re-evaluates the gaps with the reason set.
            zweiterPunkt.Punkt.Zuordnungen.Remove(zweiterPunkt.Punkt.Zuordnungen.Single(z => z.Rolle == "nachher"));
            zweiterPunkt.Rollen.Single(r => r.Rolle.Schluessel == "nachher").FehlGrund = "Haltung nach der Reinigung überstaut, Kamera nicht einsetzbar";
            editor.Pruefen();
            await Bereit(editor);
            Szene(fenster, ziel, "luecke");

            // Generated directly, bypassing the output page, with the incomplete state confirmed
            // so a customer report is produced despite the gap.
            var unvollstaendig = await Task.Run(() => Berichtsausgabe.Erzeugen(p, editor.Zugriff,
                new Berichtsauftrag(AusgabeArt.Kunde, Ausgabeprofil.Druck, haupt.Firma, AlsUnvollstaendigBestaetigt: true)));
            await Seiten(unvollstaendig.Pdf.Pdf, ziel, "unvollstaendig-seite",
                Enumerable.Range(1, unvollstaendig.Pdf.Seiten));

            // Je Musterlayout das PDF und die erste Bildseite.
            foreach (var m in muster)
            {
                // Each sample layout yields layout-<layout text>.pdf and one PNG of its first
                // image page under the same name.
                var layout = await Task.Run(() => Musterlayouts.Ausgeben(m));
                var name = "layout-" + VorlagenKatalog.LayoutText(m.Layout);
                File.WriteAllBytes(Path.Combine(ziel, name + ".pdf"), layout.Pdf.Pdf);
                await Seiten(layout.Pdf.Pdf, ziel, name,
                    [layout.Pdf.Eintraege.First(z => z.Art == "Bild").Seite], true);
            }

            // --- Beispielprojekt ----------------------------------
            haupt.ZeigeStartCommand.Execute(null);
            // First throws if there are no examples for "einsatz".
            var vorlage = Vorlagenbeispiele.Fuer("einsatz").First();
            await haupt.BeispielOeffnenAsync(vorlage, Path.Combine(temp, "beispiele"));
            await Bereit(haupt.Editor!);
            haupt.Editor!.GewaehlterPunkt = haupt.Editor.Punkte[0];
            await Bereit(haupt.Editor);
            Szene(fenster, ziel, "beispiel");

            Console.WriteLine("Bilder in " + ziel);

            // Maps a Kennung to the editor's view model through the image id; Single throws on a
            // missing or duplicate Kennung.
            BildVM BildNach(string kennung) =>
                editor.BildVon(p.Bilder.Single(x => x.Kennung == kennung).Id);

            // Öffnet ein Bild im Bildeditor mit Werkzeug und Auswahl und nimmt es auf.
            async Task BildEditorFoto(int punkt, string kennung, Werkzeug w,
                Func<Bild, Original, Guid?> auswahl, string name, bool szene = false)
            {
                // Selects the point first, then opens the image, sets tool and selection, waits up
                // to 3 s for the background image plus 400 ms, captures, and closes the editor
                // again.
                editor.GewaehlterPunkt = editor.Punkte[punkt];
                var vm = BildNach(kennung);
                editor.BildBearbeitenCommand.Execute(vm);
                editor.BildEditor!.Werkzeug = w;
                editor.BildEditor.Auswahl = auswahl(vm.Bild, vm.Original);
                // Warten does not throw on timeout, so a missing background is captured as is.
                await Warten(3000, () => editor.BildEditor?.Hintergrund != null);
                await Warten(400);
                if (szene) Szene(fenster, ziel, name);
                else Speichern(fenster, ziel, name);
                // Closing here leaves the editor free for the next call and for the output steps.
                editor.BildEditorSchliessen();
            }
        }
        catch (Exception ex)
        {
            // Only exceptions thrown on the awaited path reach this point; the full exception text
            // goes to standard error.
            Console.Error.WriteLine(ex);
            code = 1;
        }
        finally
        {
            // Null-conditional, since an exception before Oeffne leaves no editor to close.
            haupt.Editor?.Schliessen();
            // Only I/O and access errors are ignored here; any other exception from Delete leaves
            // the finally block before Shutdown.
            try { Directory.Delete(temp, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            Application.Current.Shutdown(code);
        }
    }

    /// <summary>
    /// Legt Dateien für einen Nachtrag von der Kamera an: zwei neue Aufnahmen, eine Kopie
    /// eines vorhandenen Bildes, eine weitere Aufnahme, ein abgebrochenes JPEG und eine
    /// HEIC-Datei, die nur aus dem Dateikopf besteht.
    /// </summary>
    private static List<string> Nachtrag(string ordner, string kamera)
    {
        // Paths are collected in creation order and handed to Importieren in that order.
        var liste = new List<string>();
        void Neu(string name, byte[] daten)
        {
            var ziel = Path.Combine(ordner, name);
            File.WriteAllBytes(ziel, daten);
            liste.Add(ziel);
        }
        Neu("13_Schacht_S6.jpg", Musterbilder.AlsJpeg(Echtfotos.Foto("muster/schachtdeckel-gehweg"),
            new MusterExif(new DateTime(2026, 12, 3, 10, 2, 0), "+01:00"), 88));
        Neu("14_S4_Spuelung_nah.jpg", Musterbilder.AlsJpeg(
            Echtfotos.Foto("muster/spuelduese-schacht", new Rechteck(0.25, 0.2, 0.5, 0.6)),
            new MusterExif(new DateTime(2026, 12, 3, 10, 6, 0), "+01:00"), 88));
        // A byte-identical copy of a file already present in the camera folder.
        Neu("kopie_06_H12_34m_vorher.jpg", File.ReadAllBytes(
            Path.Combine(kamera, "06_H12_34m_vorher.jpg")));
        // Reuses the name of a file in the camera folder but with new image content.
        Neu("04_H12_12m_vorher.jpg", Musterbilder.AlsJpeg(Echtfotos.Foto("muster/schacht-innen"),
            new MusterExif(new DateTime(2026, 12, 3, 10, 9, 0), "+01:00"), 88));
        var abgebrochen = Musterbilder.AlsJpeg(Echtfotos.Foto("muster/schachtdeckel-asphalt"), null, 88);
        // Keeps the first third of the JPEG bytes; a 90,000-byte image yields a 30,000-byte file.
        Neu("15_abgebrochen.jpg", abgebrochen.AsSpan(0, abgebrochen.Length / 3).ToArray());
        Neu("IMG_0815.heic", [0, 0, 0, 24, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'h',
            (byte)'e', (byte)'i', (byte)'c']);
        return liste;
    }

    /// <summary>Klickt einen Eintrag der Navigation an.</summary>
    private static async Task NavKlick(MainWindow fenster, HauptVM haupt, NavZiel ziel, Func<object, bool> erwartet, string? titel = null)
    {
        // First throws if no navigation entry matches target and optional title.
        var eintrag = haupt.Navigation.First(e => e.Ziel == ziel && (titel is null || e.Titel == titel));
        // Setting the list selection stands in for a mouse click and lets the window's own
        // selection handling switch the page.
        fenster.Nav.SelectedItem = eintrag;
        await Warten(3000, () => erwartet(haupt.Aktuell!) && ReferenceEquals(haupt.NavGewaehlt, eintrag) &&
            ReferenceEquals(fenster.Nav.SelectedItem, eintrag));
        // Warten reports no timeout, so the three conditions are checked again and a mismatch
        // becomes an exception naming the page reached and the marked entry.
        if (!erwartet(haupt.Aktuell!) || !ReferenceEquals(haupt.NavGewaehlt, eintrag) ||
            !ReferenceEquals(fenster.Nav.SelectedItem, eintrag))
            throw new InvalidOperationException(
                $"Navigation „{eintrag.Titel}“: Seite {haupt.Aktuell!.GetType().Name}, markiert „{haupt.NavGewaehlt?.Titel}“.");
        // Extra pause after a successful switch so the new page finishes rendering.
        await Warten(500);
    }

    private static async Task Ausgabe(AusgabeVM ausgabe)
    {
        // Zuerst dem Anstoß der Erzeugung Zeit geben, dann warten, bis sie fertig ist.
        await Warten(400);
        // Up to 40 s for generation to finish with at least one page and a result; on timeout the
        // caller simply continues.
        await Warten(40000, () => !ausgabe.Laeuft && ausgabe.Seiten.Count > 0 && ausgabe.Ergebnis != null);
        await Warten(600);
    }

    /// <summary>Wartet, bis die Musterseiten des Vorlageneditors fertig sind.</summary>
    private static async Task Muster(VorlageEditorVM ve)
    {
        await Warten(900);
        // Up to 20 s for the template editor's sample pages, with pauses before and after as in
        // Ausgabe.
        await Warten(20000, () => !ve.MusterLaeuft && ve.Musterseiten.Count > 0);
        await Warten(500);
    }

    /// <summary>Wartet, bis alle Bilder des Editors eine Vorschau haben.</summary>
    private static async Task Bereit(EditorVM editor)
    {
        await Warten(200);
        // Covers images of every role of every point plus the inbox; All is true for an empty set,
        // so an editor without images counts as ready.
        await Warten(8000, () => editor.Punkte.SelectMany(p => p.Rollen).SelectMany(r => r.Bilder)
            .Concat(editor.Eingang).All(b => b.Vorschau != null));
        await Warten(400);
    }

    private static async Task Warten(int ms, Func<bool>? bis = null)
    {
        // Without a condition this waits the full time; with one it returns as soon as the
        // condition holds, checked before each 50 ms step.
        var ende = DateTime.UtcNow.AddMilliseconds(ms);
        while (DateTime.UtcNow < ende)
        {
            if (bis is not null && bis()) return;
            await Task.Delay(50);
            // Yielding at ApplicationIdle lets the dispatcher finish pending layout, rendering and
            // input before the next check.
            await Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }
    }

    /// <summary>
    /// Rollt die größte Bildlauffläche auf die Seite. Die Seiten stehen untereinander,
    /// daher wird die Gesamthöhe durch die Seitenzahl geteilt.
    /// </summary>
    private static void ZurSeite(MainWindow fenster, int seite)
    {
        // The tallest scroll area is taken as the page preview; without any scroll area nothing
        // happens.
        var fläche = Alle<ScrollViewer>(fenster).OrderByDescending(s => s.ExtentHeight).FirstOrDefault();
        if (fläche is null) return;
        fläche.UpdateLayout();
        // Assumes the current page is an AusgabeVM, otherwise the cast throws; Math.Max avoids
        // division by zero with no pages. Extent 12,000 with 4 pages gives 3,000 per page, so page
        // 2 scrolls to 3,006.
        var jeSeite = fläche.ExtentHeight / Math.Max(1,
            ((AusgabeVM)((HauptVM)fenster.DataContext!).Aktuell!).Seiten.Count);
        fläche.ScrollToVerticalOffset(jeSeite * (seite - 1) + 6);
    }


    private static IEnumerable<T> Alle<T>(DependencyObject wurzel) where T : DependencyObject
    {
        // Walks the visual tree depth first, parent before its children, and yields lazily while
        // the caller enumerates.
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(wurzel); i++)
        {
            var kind = System.Windows.Media.VisualTreeHelper.GetChild(wurzel, i);
            if (kind is T t) yield return t;
            foreach (var k in Alle<T>(kind)) yield return k;
        }
    }

    /// <summary>Speichert die angegebenen Seiten eines PDF als PNG.</summary>
    /// <param name="einzeln">Dateiname ohne Seitennummer.</param>
    private static async Task Seiten(byte[] pdf, string ziel, string name, IEnumerable<int> seiten,
        bool einzeln = false)
    {
        // All pages are rendered once, then only the requested ones are saved; numbers outside 1
        // to page count are skipped silently.
        var bilder = await PdfSeiten.Zeichnen(pdf, 1588);
        foreach (var seite in seiten)
            if (seite >= 1 && seite <= bilder.Count)
                File.WriteAllBytes(Path.Combine(ziel, einzeln ? name + ".png" : $"{name}-{seite}.png"),
                    BildRechner.AlsPng(bilder[seite - 1]));
    }

    /// <summary>Rendert den Fensterinhalt mit dem angegebenen Faktor.</summary>
    private static BitmapSource Rendern(MainWindow fenster, int faktor)
    {
        var fläche = (FrameworkElement)fenster.Content!;
        fläche.UpdateLayout();
        // At factor 2 a 1584 × 961 content area gives a 3168 × 1922 bitmap at 192 DPI, the same
        // logical size with twice the pixels per side.
        var b = (int)Math.Round(fläche.ActualWidth * faktor);
        var h = (int)Math.Round(fläche.ActualHeight * faktor);
        var bild = new RenderTargetBitmap(b, h, 96 * faktor, 96 * faktor, PixelFormats.Pbgra32);
        bild.Render(fläche);
        return bild;
    }

    private static void Png(BitmapSource bild, string pfad)
    {
        var enc = new PngBitmapEncoder();
        enc.Frames.Add(BitmapFrame.Create(bild));
        // The using declaration closes the file after Save; an existing file of that name is
        // overwritten.
        using var f = File.Create(pfad);
        enc.Save(f);
    }

    /// <summary>Speichert die Aufnahme mit Faktor 1 und Faktor 2.</summary>
    private static void Speichern(MainWindow fenster, string ziel, string name)
    {
        Png(Rendern(fenster, 1), Path.Combine(ziel, name + ".png"));
        Png(Rendern(fenster, 2), Path.Combine(ziel, name + "@2x.png"));
    }

    private static void Szene(MainWindow fenster, string ziel, string name) =>
        Png(Rendern(fenster, 2), Path.Combine(ziel, "szene-" + name + "@2x.png"));
}
