namespace BribeRio.FotoReport.App.ViewModels;

/// Ziel des Navigations-Klicks (Gruppen + Datei-Kommandos).
public enum NavZiel { Gruppe, NeuerBericht, Bereich, Oeffnen, Beispiele, Bericht, Ausgabe, Vorlage, Firma }

/// Registerkarten der Vorlagensteuerung.
public enum VorlagenAbschnitt { Allgemein, Angaben, Aufnahmen, Berichtsangaben, Gestaltung }

/// Werkzeug für die Bearbeitung am Foto.
public enum Werkzeug { Auswahl, Pfeil, Kreis, Rahmen, Text, Nummer, Detail, Schwaerzen, Zuschneiden }
