# Funções dos testes para a bandeja pelo D-Bus e as janelas pelo xdotool (ver shared/TRABALHOS.md).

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
janela() { xdotool search --name "$1"; }
