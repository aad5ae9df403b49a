#!/usr/bin/env bash
# Instala o PinguPrint a partir da fonte sob um prefixo (por padrão /usr/local): o build publicado
# em P/lib/pinguprint, o comando P/bin/pinguprint, a entrada do menu e o ícone. Com --desinstalar,
# remove exatamente esses, e deixa a casa do usuário como está.
#
# Uso: ./instalar.sh [--desinstalar] [--prefixo P]
set -euo pipefail

raiz=$(dirname "$0")
prefixo=/usr/local
desinstalar=false

uso() {
    echo "uso: $0 [--desinstalar] [--prefixo P]" >&2
    exit 2
}

while [ $# -gt 0 ]; do
    case "$1" in
        --desinstalar) desinstalar=true ;;
        --prefixo) [ $# -ge 2 ] || uso; prefixo=$2; shift ;;
        *) uso ;;
    esac
    shift
done

programa="$prefixo/lib/pinguprint"
comando="$prefixo/bin/pinguprint"
entrada="$prefixo/share/applications/pinguprint.desktop"
icone="$prefixo/share/icons/hicolor/256x256/apps/pinguprint.png"

if $desinstalar; then
    rm -rf "$programa"
    rm -f "$comando" "$entrada" "$icone"
    echo "PinguPrint removido de $prefixo."
    exit 0
fi

dotnet publish "$raiz/src" -c Release -o "$programa" -nologo -v q -clp:ErrorsOnly
mkdir -p "$(dirname "$comando")" "$(dirname "$entrada")" "$(dirname "$icone")"
# O link é relativo, para valer também com um prefixo relativo.
ln -sfr "$programa/pinguprint" "$comando"
install -m 644 "$raiz/src/pinguprint.desktop" "$entrada"
install -m 644 "$raiz/src/images/icone-256.png" "$icone"
echo "PinguPrint instalado em $prefixo (comando: $comando)."
