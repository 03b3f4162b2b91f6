# Shared by run-service.sh and run-tests.sh (source it): starts the SQL Server stand-in
# and writes the registry values of SOFTWARE\FENVILIN\VSDD Service under a MONO_REGISTRY_PATH of its own.

# vsdd_prepare STATE INSTALL: databases, vault and registry under STATE; the programs in INSTALL.
vsdd_prepare() {
    local state="$1" install="$2" root
    root="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
    mkdir -p "$state/db" "$state/data" "$state/registry"
    vsdd_stop "$state"
    : > "$state/standin.log"
    mono "$root/bin/install/SqlServerStandIn.exe" --port 0 --data "$state/db" \
        --schema "vSDD=$root/002_MDB/sql/vSDD.sql" --schema "PARAM=$root/002_MDB/sql/vSDD.sql" --schema "SDD=$root/stubs/SddDb/SDD.sql" \
        > "$state/standin.log" 2>&1 &
    echo $! > "$state/standin.pid"
    local port=""
    for _ in $(seq 1 100); do
        port="$(sed -n 's/^listening on 127\.0\.0\.1:\([0-9]*\)$/\1/p' "$state/standin.log")"
        [ -n "$port" ] && break
        sleep 0.1
    done
    [ -n "$port" ] || { cat "$state/standin.log" >&2; return 1; }
    export MONO_REGISTRY_PATH="$state/registry"
    local pass
    pass="$(csharp -r:"$install/Fenvilin.VSDD.CommandServer.Components.MDB.dll" -e 'print(Fenvilin.VSDD.Commons.Encryption.Encrypt("vsdd"));')"
    local key="$MONO_REGISTRY_PATH/LocalMachine/software/fenvilin/vsdd service"
    mkdir -p "$key"
    {
        echo "<values>"
        vsdd_value DbTypeName SqlServer
        vsdd_value SqlServerName "127.0.0.1,$port"
        vsdd_value vSDDDBName vSDD
        vsdd_value PARAMDBName PARAM
        vsdd_value SqlServerUser sa
        vsdd_value SqlServerPass "$pass"
        vsdd_value InstallLocation "$install"
        vsdd_value MDBBasePath "$state/data"
        echo "</values>"
    } > "$key/values.xml"
}

vsdd_value() {
    printf '<value name="%s" type="string">%s</value>\n' "$1" "$2"
}

# vsdd_stop STATE: stops the stand-in started by vsdd_prepare.
vsdd_stop() {
    if [ -f "$1/standin.pid" ]; then
        kill "$(cat "$1/standin.pid")" 2>/dev/null || true
        rm -f "$1/standin.pid"
    fi
}
