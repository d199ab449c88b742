#!/usr/bin/env bash
# Stand-in for the Oracle database server: starts MariaDB (as root, without systemd) when it is not
# running, puts it in Oracle SQL mode, and creates the database and user that DorriRa logs in with.
# Safe to run again. Data Source: 127.0.0.1:3306/dorrira, User ID: dorrira, Password: dorrira.
set -e
if ! mysqladmin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mysqld_safe --user=mysql --sql-mode=ORACLE >/dev/null 2>&1 &)
    for i in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 0.5; done
fi
mysql -uroot <<'SQL'
SET GLOBAL sql_mode = 'ORACLE';
CREATE DATABASE IF NOT EXISTS dorrira;
CREATE USER IF NOT EXISTS 'dorrira'@'127.0.0.1' IDENTIFIED BY 'dorrira';
GRANT ALL ON dorrira.* TO 'dorrira'@'127.0.0.1';
SQL
