namespace PinguPrint.Service;

/// <summary>
/// Um monitor físico montado em coordenadas lógicas: o conector, onde o
/// canto superior esquerdo cai (em pixels lógicos), a escala, a resolução
/// física e se é o primário.
/// </summary>
internal sealed record MonitorLogico(
    string Conector,
    int XLogico,
    int YLogico,
    double Escala,
    int LarguraFisica,
    int AlturaFisica,
    bool Primario);
