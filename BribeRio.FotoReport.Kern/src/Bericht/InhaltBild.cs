namespace BribeRio.FotoReport.Kern.Bericht;
/// <summary>Ein Bild, so wie es gesetzt werden kann.</summary>
/// <param name="Kennung">Stabile Kennung des Schritts.</param>
/// <param name="Rolle">Rolle im Ablauf.</param>
/// <param name="Zeit">Zeit des Schritts, als Text.</param>
/// <param name="Kurztext">Kurztext unter dem Bild.</param>
/// <param name="Langtext">Langtext.</param>
/// <param name="Jpeg">Bilddaten.</param>
/// <param name="Breite">Breite der Bilddaten in Pixeln.</param>
/// <param name="Hoehe">Höhe der Bilddaten in Pixeln.</param>
/// <param name="Herkunft">Zustand der Übergabe ("Original" oder "umgewandelt"), falls gesetzt.</param>
/// <param name="InterneNotiz">Interne Bildnotiz, falls gesetzt.</param>
/// <param name="Nachweis">Nachweisstreifen, falls vorhanden.</param>
/// <param name="NichtFreigegeben">Das Bild ist nicht freigegeben.</param>
public sealed record InhaltBild(
    string Kennung,
    string Rolle,
    string Zeit,
    string Kurztext,
    string Langtext,
    byte[] Jpeg,
    int Breite,
    int Hoehe,
    string? Herkunft = null,
    string? InterneNotiz = null,
    InhaltNachweis? Nachweis = null,
    bool NichtFreigegeben = false)
{
    /// <summary>Zellgröße des Bildes im Bericht; standardmäßig halb.</summary>
    public Zellgroesse Groesse { get; init; } = Zellgroesse.Halb;

    /// <summary>Die Zellgröße ist fest vorgegeben.</summary>
    public bool GroesseFest { get; init; }

    /// <summary>Herkunft kurz, mit runden Klammern ("(umgewandelt)"), direkt im Bildkopf.</summary>
    public string? HerkunftKurz { get; init; }
}
