#!/bin/bash
# Uma sessão de desktop para esta máquina sem desktop: põe de pé só o que ainda não está
# rodando (Xvfb, barramento D-Bus da sessão com o dconf ativável, status-notifier-watcher,
# dunst e o substituto do portal de captura em stubs/PortalDeCaptura), roda o comando dado
# nela, e no fim para, pelo PID, o que ela mesma iniciou. Sai com o código do comando.
#
# Uso: stubs/sessao.sh COMANDO [ARGUMENTOS...]
set -u

if [ $# -eq 0 ]; then
    echo "uso: $0 COMANDO [ARGUMENTOS...]" >&2
    exit 2
fi

pasta=$(cd "$(dirname "$0")" && pwd)
registros=$(mktemp -d "${TMPDIR:-/tmp}/sessao.XXXXXX")
iniciados=()

# Para o que foi iniciado aqui, do último para o primeiro.
parar() {
    local i
    for ((i = ${#iniciados[@]} - 1; i >= 0; i--)); do
        kill "${iniciados[i]}" 2>/dev/null
        wait "${iniciados[i]}" 2>/dev/null
    done
    rm -rf "$registros"
}
trap parar EXIT
trap 'exit 129' HUP
trap 'exit 130' INT
trap 'exit 143' TERM

falhar() {
    echo "sessao.sh: $1" >&2
    [ -s "$2" ] && cat "$2" >&2
    exit 1
}

# Se o nome tem dono no barramento da sessão.
tem_dono() {
    gdbus call --session --dest org.freedesktop.DBus --object-path /org/freedesktop/DBus \
        --method org.freedesktop.DBus.NameHasOwner "$1" 2>/dev/null | grep -q true
}

# Espera (até 30 s) o processo $1 tomar o nome $2; $3 é o registro dele.
esperar_nome() {
    local i
    for ((i = 0; i < 300; i++)); do
        tem_dono "$2" && return 0
        kill -0 "$1" 2>/dev/null || falhar "$2: o processo saiu antes de tomar o nome." "$3"
        sleep 0.1
    done
    falhar "$2: o nome não apareceu no barramento em 30 s." "$3"
}

# Roda $2... em segundo plano, sem entrada, até que ele seja dono do nome $1.
iniciar_servico() {
    local nome=$1 registro
    shift
    tem_dono "$nome" && return 0
    registro="$registros/$(basename "$1").log"
    "$@" </dev/null >"$registro" 2>&1 &
    iniciados+=($!)
    esperar_nome "$!" "$nome" "$registro"
}

# Espera (até 30 s) o último processo iniciado, $2, escrever a linha dele no arquivo $1.
esperar_linha() {
    local i
    for ((i = 0; i < 300; i++)); do
        [ -s "$1" ] && return 0
        kill -0 "${iniciados[-1]}" 2>/dev/null || falhar "o $2 saiu." "$registros/$2.log"
        sleep 0.1
    done
    falhar "o $2 não ficou pronto em 30 s." "$registros/$2.log"
}

# Xvfb num número de tela livre: o -displayfd escolhe e escreve o número quando aceita conexões.
if [ -z "${DISPLAY:-}" ]; then
    Xvfb -displayfd 3 -screen 0 1280x800x24 -nolisten tcp </dev/null 3>"$registros/tela" >"$registros/Xvfb.log" 2>&1 &
    iniciados+=($!)
    esperar_linha "$registros/tela" Xvfb
    export DISPLAY=":$(head -n1 "$registros/tela")"
fi

# Barramento da sessão: o dconf é ativado nele (ca.desrt.dconf), e o gsettings grava por ele.
if [ -z "${DBUS_SESSION_BUS_ADDRESS:-}" ]; then
    dbus-daemon --session --nofork --nopidfile --print-address=3 </dev/null 3>"$registros/barramento" >"$registros/dbus-daemon.log" 2>&1 &
    iniciados+=($!)
    esperar_linha "$registros/barramento" dbus-daemon
    export DBUS_SESSION_BUS_ADDRESS=$(head -n1 "$registros/barramento")
fi
export GSETTINGS_BACKEND=${GSETTINGS_BACKEND:-dconf}

iniciar_servico org.kde.StatusNotifierWatcher status-notifier-watcher
iniciar_servico org.freedesktop.Notifications dunst

# O portal é compilado uma vez (e de novo só quando o código dele muda), na saída própria.
if ! tem_dono org.freedesktop.portal.Desktop; then
    projeto="$pasta/PortalDeCaptura"
    saida="$projeto/bin/sessao"
    mkdir -p "$saida"
    (
        flock 9
        if [ ! -f "$saida/PortalDeCaptura.dll" ] \
            || [ -n "$(find "$projeto" -maxdepth 1 \( -name '*.cs' -o -name '*.csproj' \) -newer "$saida/PortalDeCaptura.dll")" ]; then
            dotnet build "$projeto" -nologo -v q -o "$saida" </dev/null >"$registros/build.log" 2>&1 \
                || falhar "a compilação do PortalDeCaptura falhou." "$registros/build.log"
        fi
    ) 9>"$saida/.compilando" || exit 1
    iniciar_servico org.freedesktop.portal.Desktop dotnet "$saida/PortalDeCaptura.dll"
fi

"$@"
exit $?
