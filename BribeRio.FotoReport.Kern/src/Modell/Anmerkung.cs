namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Eine Markierung auf einem Bild, in Koordinaten 0..1 des aufrechten Originals. Nummer und Text
/// nutzen nur den ersten Punkt; ein Detailrahmen verweist mit ZielBildId auf sein Detailbild.
/// </summary>
public sealed record Anmerkung(Guid Id, AnmerkungsArt Art, double X1, double Y1, double X2, double Y2,
    string Text = "", int Nummer = 0, Markierungsfarbe Farbe = Markierungsfarbe.Rot, Guid? ZielBildId = null);
