#!/usr/bin/env bash
# ./run.sh test | start: installs what is missing, starts MariaDB, loads the schema and builds;
# then runs the tests against the service (the last with the stand-in stopped), or starts the OmniDocs
# stand-in and the service.
set -e
cd "$(dirname "$0")"
if ! dpkg -s mono-devel mariadb-server >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb < src/BribeNia/schema.sql
dotnet build src/BribeNia
python3 stubs/omnidocs.py &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
case "$1" in
  start)
    mono src/BribeNia/bin/Debug/net48/BribeNia.exe ;;
  test)
    mono src/BribeNia/bin/Debug/net48/BribeNia.exe &
    for i in $(seq 60); do (exec 3<>/dev/tcp/localhost/8080) 2>/dev/null && break; sleep 1; done
    dotnet test tests --filter 'FullyQualifiedName!~UnreachableApiGivesItsErrorAndIsLogged'
    kill %1 && wait %1 || true
    dotnet test tests --no-build --filter 'FullyQualifiedName~UnreachableApiGivesItsErrorAndIsLogged' ;;
  *)
    echo "usage: ./run.sh test | start" >&2; exit 2 ;;
esac
