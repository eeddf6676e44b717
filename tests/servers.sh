#!/usr/bin/env bash
# Starts MariaDB and PostgreSQL on this machine and creates the sample database the tests use
# (settings: tests/ElraNo.Tests/test.settings).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || { mkdir -p /run/mysqld; chown mysql:mysql /run/mysqld; (mysqld_safe >/dev/null 2>&1 &); }
  for i in $(seq 1 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
pgver=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_ctlcluster "$pgver" main start >/dev/null 2>&1 || true
for i in $(seq 1 30); do su postgres -c "psql -qtAc 'select 1'" >/dev/null 2>&1 && break; sleep 1; done
mysql -u root <<SQL
CREATE DATABASE IF NOT EXISTS elrano_sample;
CREATE USER IF NOT EXISTS 'elrano'@'localhost' IDENTIFIED BY 'elrano';
CREATE USER IF NOT EXISTS 'elrano'@'127.0.0.1' IDENTIFIED BY 'elrano';
GRANT ALL ON *.* TO 'elrano'@'localhost' WITH GRANT OPTION;
GRANT ALL ON *.* TO 'elrano'@'127.0.0.1' WITH GRANT OPTION;
FLUSH PRIVILEGES;
SQL
mysql -u root elrano_sample < "$here/sample.mysql.sql"
su postgres -c "psql -qtAc \"select 1 from pg_roles where rolname='elrano'\"" | grep -q 1 || su postgres -c "psql -qc \"create role elrano login superuser password 'elrano'\""
su postgres -c "psql -qtAc \"select 1 from pg_database where datname='elrano_sample'\"" | grep -q 1 || su postgres -c "createdb -O elrano elrano_sample"
PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=elrano psql -q -h 127.0.0.1 -U elrano -d elrano_sample -f "$here/sample.pgsql.sql" >/dev/null
