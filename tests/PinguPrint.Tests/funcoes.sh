# Funções dos testes na sessão: a bandeja pelo D-Bus, as janelas e o mouse pelo xdotool (ver shared/TRABALHOS.md).

# Espera até 60 s a condição "$@" valer.
esperar() {
    for _ in $(seq 600); do "$@" > /dev/null 2>&1 && return 0; sleep 0.1; done
    echo "não aconteceu: $*" >&2; return 1
}

# O item registrado no watcher: "SERVICO/CAMINHO", ou só o serviço (em /StatusNotifierItem).
item() {
    gdbus call --session --dest org.kde.StatusNotifierWatcher --object-path /StatusNotifierWatcher \
        --method org.freedesktop.DBus.Properties.Get org.kde.StatusNotifierWatcher RegisteredStatusNotifierItems \
        | grep -o "'[^']*'" | head -n1 | tr -d "'"
}

tem_item() { [ -n "$(item)" ]; }
servico() { local i; i=$(item); echo "${i%%/*}"; }
caminho() { local i; i=$(item); [[ "$i" == */* ]] && echo "/${i#*/}" || echo /StatusNotifierItem; }

# O caminho do menu do item.
menu() {
    gdbus call --session --dest "$(servico)" --object-path "$(caminho)" \
        --method org.freedesktop.DBus.Properties.Get org.kde.StatusNotifierItem Menu \
        | grep -o "'[^']*'" | tr -d "'"
}

layout() {
    gdbus call --session --dest "$(servico)" --object-path "$(menu)" \
        --method com.canonical.dbusmenu.GetLayout -- 0 -1 '["label"]'
}

# Clica o item do menu que tem o rótulo $1.
clicar() {
    local id
    id=$(layout | grep -o "([0-9]*, {'label': <'$1'>" | grep -o "^([0-9]*" | tr -d '(')
    gdbus call --session --dest "$(servico)" --object-path "$(menu)" \
        --method com.canonical.dbusmenu.Event -- "$id" clicked '<"">' 0 > /dev/null
}

# O xdotool não casa acentos no nome: o padrão usa só o que é ASCII.
janela() { xdotool search --onlyvisible --name "$1"; }

# Dá o foco à janela $1 (sem gerenciador de janelas ninguém mais dá) e manda as teclas $2...
teclar() {
    local w; w=$(janela "$1" | head -n1)
    xdotool windowfocus --sync "$w"; sleep 0.5
    shift; xdotool key "$@"
}

# Arrasta de ($1,$2) a ($3,$4) na tela, com pausas: o maim perde um arrasto rápido.
arrastar() {
    xdotool mousemove "$1" "$2"; sleep 0.3; xdotool mousedown 1; sleep 0.3
    xdotool mousemove $((($1 + $3) / 2)) $((($2 + $4) / 2)); sleep 0.3
    xdotool mousemove "$3" "$4"; sleep 0.3; xdotool mouseup 1
}

tamanho() { identify -format '%wx%h\n' "$1"; }
