#!/usr/bin/env bash
# Installs MariaDB from Debian's packages when it is missing, starts it when it is not running, and
# creates the database and the user of src/appsettings.json, with the tests' database beside it.
set -e
if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS sgidb3 CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'sgi'@'%' IDENTIFIED BY 'sgi';
GRANT ALL PRIVILEGES ON sgidb3.* TO 'sgi'@'%';
GRANT ALL PRIVILEGES ON sgidb3_pruebas.* TO 'sgi'@'%';
SQL
