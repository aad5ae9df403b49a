#!/usr/bin/env bash
# Instala, com o apt-get, os pacotes do Debian que a sessão de stubs/sessao.sh e os testes usam,
# quando algum falta.
set -euo pipefail
pacotes=(xvfb dbus procps maim imagemagick xdotool libglib2.0-bin dconf-gsettings-backend dconf-service
         gsettings-desktop-schemas gnome-settings-daemon-common gnome-shell-common
         haskell-status-notifier-item-utils dunst fontconfig)
faltam=()
for pacote in "${pacotes[@]}"; do
    dpkg-query -W -f='${Status}' "$pacote" 2>/dev/null | grep -q 'install ok installed' || faltam+=("$pacote")
done
if [ ${#faltam[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${faltam[@]}"
fi
