#!/usr/bin/env bash
# Instala lo que falta en la maquina, compila y ejecuta.
#   ./run.sh start [base]   sirve los cuatro servicios en <base> (http://localhost:8080/ si no se da)
#   ./run.sh test           compila y corre las pruebas bajo Mono
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi

bash stubs/postgres.sh

case "${1:-}" in
    start)
        dotnet build src/eSFAApi.csproj -nologo -v q
        exec mono src/bin/Debug/net48/eSFAApi.exe "${@:2}"
        ;;
    test)
        dotnet build tests/Tests.csproj -nologo -v q
        paquetes=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
        salida=$(mktemp)
        set +e
        mono "$paquetes/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll | tee "$salida"
        rc=${PIPESTATUS[0]}
        set -e
        resumen=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$salida" | tail -1 | tr -dc '0-9,')
        IFS=, read -r total errores fallidas omitidas <<<"$resumen"
        echo "$((total - fallidas - omitidas)) passed, $((fallidas + errores)) failed, $omitidas skipped"
        exit "$rc"
        ;;
    *)
        echo "uso: $0 start [base] | test" >&2
        exit 2
        ;;
esac
