# Sourced by run-tests.sh and start.sh: db.sh <database> fresh|keep
# Starts PostgreSQL when it is not running, gives the postgres user the password of the connection string,
# and loads the schema files into the database when it is new (fresh: always new).
DB_NAME=$1
export PGHOST=localhost PGUSER=postgres PGPASSWORD=${PGPASSWORD:-postgres}
export WELRIRIX_CONNECTION=${WELRIRIX_CONNECTION:-"Host=localhost;Port=5432;Username=postgres;Password=$PGPASSWORD;Database=$DB_NAME"}
if ! pg_isready -q -h localhost; then
	if command -v pg_ctlcluster >/dev/null; then pg_ctlcluster "$(ls /etc/postgresql | sort -V | tail -1)" main start; fi
	for _ in $(seq 30); do pg_isready -q -h localhost && break; sleep 1; done
fi
if ! psql -d postgres -c 'select 1' >/dev/null 2>&1 && [ "$(id -u)" = 0 ]; then
	env -u PGHOST su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD '$PGPASSWORD'\""
fi
if [ "$2" = fresh ]; then dropdb --if-exists "$DB_NAME"; fi
if ! psql -d "$DB_NAME" -c 'select 1' >/dev/null 2>&1; then
	createdb "$DB_NAME"
	for f in stubs/Data/property.sql stubs/Data/assetmanagement.sql src/MeterManagement/Water/Schema/*.sql; do
		psql -q -v ON_ERROR_STOP=1 -d "$DB_NAME" -f "$f"
	done
fi
