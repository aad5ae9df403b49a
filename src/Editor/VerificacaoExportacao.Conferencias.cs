using Avalonia.Controls.Shapes;

namespace PinguPrint.Editor;

// Da verificação da exportação, as formas postas pelo editor e a conferência,
// no arquivo relido, de cada anotação da cena.
internal static partial class VerificacaoExportacao
{
    // O bloco do mosaico que MontarRecortes pede.
    private const int BlocoDoMosaico = 8;

    // As formas preenchidas, registradas pelo editor exatamente sobre Retangulo e Circulo.
    private static void MontarFormas(EditorWindow janela)
    {
        var retangulo = new Rectangle { Fill = new SolidColorBrush(Verde) };
        GeometriaUtil.Posicionar(retangulo, Retangulo.ToRect(1));
        janela.Registrar(Ferramenta.Retangulo, retangulo);

        var circulo = new Ellipse { Fill = new SolidColorBrush(Vermelho) };
        GeometriaUtil.Posicionar(circulo, Circulo.ToRect(1));
        janela.Registrar(Ferramenta.Elipse, circulo);
    }

    // O meio de cada forma tem a cor dela; logo antes do canto do retângulo ainda é o fundo.
    private static void ConferirAnotacoes(ArquivoExportado arquivo)
    {
        arquivo.ConferirCor(MeioDoRetangulo, Verde, "retângulo");
        arquivo.ConferirCor(MeioDoCirculo, Vermelho, "círculo");
        ConferirFundoEm(arquivo, AntesDoRetangulo, "antes do retângulo");
    }

    // Dentro do Mosaico cada bloco é de uma cor só (a do seu canto) e a região não é mais a entrada.
    private static void ConferirMosaico(ArquivoExportado arquivo)
    {
        bool mudou = false;
        for (int y = Mosaico.Y; y < Mosaico.Bottom; y++)
        for (int x = Mosaico.X; x < Mosaico.Right; x++)
        {
            var obtido = arquivo.Ler(x, y);
            mudou |= obtido != Padrao(x, y);
            int cantoX = Mosaico.X + (x - Mosaico.X) / BlocoDoMosaico * BlocoDoMosaico;
            int cantoY = Mosaico.Y + (y - Mosaico.Y) / BlocoDoMosaico * BlocoDoMosaico;
            var esperado = arquivo.Ler(cantoX, cantoY);
            if (obtido != esperado)
            {
                // Só o primeiro bloco irregular é relatado, como no fundo.
                arquivo.Falhar($"mosaico: o bloco de {BlocoDoMosaico} px em ({cantoX},{cantoY}) não é liso: " +
                               $"em ({x},{y}) obtido {obtido}, esperado {esperado}");
                return;
            }
        }
        if (!mudou) arquivo.Falhar($"mosaico: a região {Mosaico} saiu igual à entrada");
    }

    // Dentro do Desfoque a imagem mudou, e os vizinhos diferem menos entre si do que na entrada.
    private static void ConferirDesfoque(ArquivoExportado arquivo)
    {
        bool mudou = false;
        long variacao = 0, variacaoDaEntrada = 0;
        for (int y = Desfoque.Y; y < Desfoque.Bottom; y++)
        for (int x = Desfoque.X; x < Desfoque.Right; x++)
        {
            var obtido = arquivo.Ler(x, y);
            mudou |= obtido != Padrao(x, y);
            // Cada par de vizinhos (à direita e embaixo) dentro da região conta uma vez.
            if (x + 1 < Desfoque.Right)
            {
                variacao += Diferenca(obtido, arquivo.Ler(x + 1, y));
                variacaoDaEntrada += Diferenca(Padrao(x, y), Padrao(x + 1, y));
            }
            if (y + 1 < Desfoque.Bottom)
            {
                variacao += Diferenca(obtido, arquivo.Ler(x, y + 1));
                variacaoDaEntrada += Diferenca(Padrao(x, y), Padrao(x, y + 1));
            }
        }
        if (!mudou)
        {
            arquivo.Falhar($"desfoque: a região {Desfoque} saiu igual à entrada");
            return;
        }
        if (variacao >= variacaoDaEntrada)
            arquivo.Falhar($"desfoque: os vizinhos na região {Desfoque} diferem {variacao} no total, " +
                           $"esperado menos que os {variacaoDaEntrada} da entrada");
    }

    // Cada traço está desenhado no seu ponto; entre os traços e fora do arrasto ficou o fundo.
    private static void ConferirTracos(ArquivoExportado arquivo)
    {
        arquivo.ConferirAnotado(MeioDaCaneta, "caneta");
        arquivo.ConferirAnotado(MeioDaLinha, "linha");
        arquivo.ConferirAnotado(HasteDaSeta, "haste da seta");
        arquivo.ConferirAnotado(PontaDaSeta, "ponta da seta");
        ConferirFundoEm(arquivo, EntreOsTracos, "entre os traços");
        arquivo.ConferirAnotado(MeioDoPrimeiroTrecho, "arrasto da caneta (primeiro trecho)");
        arquivo.ConferirAnotado(MeioDoSegundoTrecho, "arrasto da caneta (segundo trecho)");
        ConferirFundoEm(arquivo, ForaDoArrasto, "fora do arrasto da caneta");
    }

    private static void ConferirFundoEm(ArquivoExportado arquivo, PixelPoint ponto, string descricao)
    {
        if (!arquivo.FundoIntacto(ponto.X, ponto.Y))
            arquivo.Falhar($"{descricao}: em ({ponto.X},{ponto.Y}) obtido {arquivo.Ler(ponto.X, ponto.Y)}, " +
                           $"esperado o fundo {Padrao(ponto.X, ponto.Y)}");
    }

    // A soma das diferenças dos três canais.
    private static int Diferenca(Color a, Color b) =>
        Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);
}
