#!/usr/bin/env bash
# Prepares the local Firebird 3 server (Debian firebird3.0-server) for the programs and the tests, as root:
# - the user client/client (the code's default) with the right to create databases
#   (GRANT CREATE DATABASE lives in the security database, which accepts only local attachments:
#    it is done in embedded mode, before the server starts);
# - the server started (fbguard, running as root, so it can create databases in any test folder).
# A database is then made by the tests (tests/MIVENIX.Tests/TestDatabase.cs) or by hand:
#   echo "create database 'localhost:<folder>/data.fdb' user 'client' password 'client';" | isql-fb -q
#   isql-fb -q -user client -password client -i database/schema.sql localhost:<folder>/data.fdb
#   (and photos.sql into photos.gdb in the same folder)
set -euo pipefail

can_create_database() {
    local dir
    dir=$(mktemp -d)
    chmod 777 "$dir"
    local ok=1
    if echo "create database 'localhost:$dir/check.fdb' user 'client' password 'client'; drop database;" \
        | isql-fb -q >/dev/null 2>&1; then
        ok=0
    fi
    rm -rf "$dir"
    return $ok
}

# the database of the programs (PelmenoCSv2.ini beside each program points at it), made once from the scripts,
# with the example site data of exemple.sql
DATA=/var/lib/firebird/3.0/data
create_program_databases() {
    local script name
    for name in mivenix.fdb:schema.sql photos.gdb:photos.sql; do
        script=$(dirname "$0")/${name#*:}
        name=${name%%:*}
        if [ ! -f "$DATA/$name" ]; then
            echo "create database 'localhost:$DATA/$name' user 'client' password 'client';" | isql-fb -q
            isql-fb -q -user client -password client -i "$script" "localhost:$DATA/$name"
            if [ "$name" = mivenix.fdb ]; then
                isql-fb -q -user client -password client -i "$(dirname "$0")/exemple.sql" "localhost:$DATA/$name"
            fi
        fi
    done
}

if pgrep -x fbguard >/dev/null || pgrep -x firebird >/dev/null; then
    if can_create_database; then
        create_program_databases
        exit 0
    fi
    echo "Firebird is running but user client/client cannot create databases: stop the server and run $0 again" >&2
    exit 1
fi

# embedded connection to the security database (alias security.db of databases.conf)
isql-fb -q -user SYSDBA security.db <<'SQL'
create or alter user client password 'client';
grant create database to user client;
commit;
SQL

/usr/sbin/fbguard -daemon -forever

for i in $(seq 1 30); do
    if can_create_database; then
        create_program_databases
        exit 0
    fi
    sleep 1
done
echo "Firebird did not start, or user client cannot create databases" >&2
exit 1
