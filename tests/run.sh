#!/usr/bin/env bash
# Builds the program and runs all the tests under Xvfb. Brings up the local PostgreSQL cluster
# and a test role and database for the database job (run as root).
set -euo pipefail
cd "$(dirname "$0")/.."
ver=$(ls /usr/lib/postgresql | sort -n | tail -n 1)
pg_lsclusters -h | grep -q "^$ver main" || pg_createcluster "$ver" main
pg_lsclusters -h | grep -q "^$ver main .* online" || pg_ctlcluster "$ver" main start
for i in $(seq 1 30); do su postgres -c "pg_isready -q -h localhost" && break; sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='wordcloud'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE wordcloud LOGIN PASSWORD 'wordcloud'\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='wordcloud'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE DATABASE wordcloud OWNER wordcloud\""
export WORDCLOUD_TEST_ODBC="Driver={PostgreSQL Unicode};Server=localhost;Port=5432;Database=wordcloud;Uid=wordcloud;Pwd=wordcloud;"
xvfb-run -a dotnet test tests/WordCloud.Tests.csproj
