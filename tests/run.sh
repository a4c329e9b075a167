#!/usr/bin/env bash
# The build-and-test command: installs what is missing, builds the library, its stubs and tests, and
# runs the tests under Mono (MONO_IOMAP=all, xvfb-run) in a network namespace of their own, with
# MariaDB and the stand-in web program started inside it. Ends with "N passed, M failed".
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)

if [ "${1:-}" != --inside ]; then
    need=()
    command -v mono >/dev/null || need+=(mono-complete)
    command -v xvfb-run >/dev/null || need+=(xvfb xauth)
    command -v mariadbd >/dev/null || need+=(mariadb-server)
    command -v openssl >/dev/null || need+=(openssl)
    command -v ip >/dev/null || need+=(iproute2)
    command -v python3 >/dev/null || need+=(python3)
    if [ ${#need[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null 2>&1
    fi
    dotnet build "$root/stubs/WebStandIn/WebStandIn.csproj" -nologo -v q
    dotnet build "$root/tests/JallaNix.Tests.csproj" -nologo -v q
    exec "$root/stubs/WebStandIn/sandbox.sh" "$0" --inside "$@"
fi

# Inside the namespace: MariaDB with its own data folder on 127.0.0.1:3306.
db=$(mktemp -d)
mariadb-install-db --user=root --datadir="$db/data" --auth-root-authentication-method=normal >/dev/null 2>"$db/install.log" ||
    { cat "$db/install.log" >&2; exit 1; }
mariadbd --user=root --datadir="$db/data" --socket="$db/sock" --pid-file="$db/pid" --port=3306 \
    --bind-address=127.0.0.1 --skip-name-resolve --log-error="$db/err.log" 2>/dev/null &
dbpid=$!
trap 'kill $dbpid 2>/dev/null; wait $dbpid 2>/dev/null; rm -rf "$db"' EXIT
sql() { mariadb -S "$db/sock" "$@"; }
for _ in $(seq 150); do sql -e 'select 1' >/dev/null 2>&1 && break; sleep 0.2; done
sql -e 'select 1' >/dev/null 2>&1 || { cat "$db/err.log" >&2; echo "MariaDB did not start" >&2; exit 1; }
# Users and passwords as Static_Config's connection strings name them.
sql -e "create database process; create database process_logs; create database qoData;
  create or replace user 'root'@'127.0.0.1' identified by 'YOUR_MYSQL_PASSWORD'; grant all on *.* to 'root'@'127.0.0.1';
  create or replace user 'sa'@'127.0.0.1' identified by 'YOUR_MSSQL_PASSWORD'; grant all on qoData.* to 'sa'@'127.0.0.1';"
for f in "$root"/src/Schema/*.sql; do
    [ -e "$f" ] && sql "$(basename "$f" .sql)" <"$f"
done

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
# The runner of the version that the test project restores.
runner=$(sed -n 's/.*"xunit.runner.console" Version="\([^"]*\)".*/\1/p' "$root/tests/JallaNix.Tests.csproj")
MONO_IOMAP=all xvfb-run -a mono "$packages/xunit.runner.console/$runner/tools/net452/xunit.console.exe" \
    "$root/tests/bin/Debug/net48/JallaNix.Tests.dll" -noshadow -xml "$db/results.xml" "${@:2}" || true
python3 - "$db/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
total, failed, skipped, errors = (int(a.get(k, 0)) for k in ('total', 'failed', 'skipped', 'errors'))
print(f"{total - failed - skipped} passed, {failed + errors} failed")
sys.exit(1 if failed or errors or total == 0 else 0)
PY
