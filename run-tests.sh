#!/bin/bash
# The one build-and-test command: builds, installs what the tests need, makes the test
# namespaces of PROJECT.md ("agent" 10.77.0.1, "printer" 10.77.0.2), starts slapd and the MPS
# server stand-in in agent and snmpd, snmptrapd and the printer's web stand-in in printer, runs the tests inside agent, then stops what it started and deletes the namespaces.
set -eu
cd "$(dirname "$0")"
ROOT=$PWD
INSTALL_DIR=/root/GalrotixMpsServicesLinux
export PATH=$PATH:/usr/sbin:/sbin

# Debian's packages the tests need, installed when missing (services are not started by apt).
need=""
for p in slapd:slapd ldapsearch:ldap-utils snmpd:snmpd snmpget:snmp snmptrapd:snmptrapd ip:iproute2 pkill:procps openssl:openssl; do
    command -v "${p%%:*}" >/dev/null 2>&1 || need="$need ${p#*:}"
done
ldconfig -p | grep -q 'libldap-2\.5\.so\.0' || need="$need libldap-2.5-0"
if [ -n "$need" ]; then
    printf '#!/bin/sh\nexit 101\n' > /usr/sbin/policy-rc.d && chmod +x /usr/sbin/policy-rc.d
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
    rm -f /usr/sbin/policy-rc.d
fi

# Build; 005, 006, 007 and the update script are installed as the README says.
dotnet build GalrotixMps.slnx --disable-build-servers
for part in ZenneRo/ZenneRo TelraVo/TelraVo SelreLin/SelreLin; do
    dotnet publish $part.csproj --disable-build-servers -o "$INSTALL_DIR"
done
install -D -m 755 ZenneRo/src/GalroTixCore.sh /srv/GalrotixAgent/updateShells/GalroTixCore.sh

RUN=$(mktemp -d)
PIDS=""
cleanup() {
    for pid in $PIDS; do kill "$pid" 2>/dev/null || true; done
    for pid in $PIDS; do wait "$pid" 2>/dev/null || true; done
    ip netns del agent 2>/dev/null || true
    ip netns del printer 2>/dev/null || true
    rm -rf "$RUN"
}
trap cleanup EXIT

ip netns del agent 2>/dev/null || true
ip netns del printer 2>/dev/null || true
ip netns add agent
ip netns add printer
ip link add veth-agent netns agent type veth peer name veth-printer netns printer
ip -n agent addr add 10.77.0.1/24 dev veth-agent
ip -n printer addr add 10.77.0.2/24 dev veth-printer
for ns in agent printer; do
    ip -n $ns link set lo up
done
ip -n agent link set veth-agent up
ip -n printer link set veth-printer up
# Traps go to the limited broadcast address: inside agent it leaves by the veth pair.
ip -n agent route add 255.255.255.255/32 dev veth-agent

# One certificate made here for slapd (127.0.0.1) and the printer's web pages (10.77.0.2).
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost \
    -addext "subjectAltName=IP:127.0.0.1,IP:10.77.0.2,DNS:localhost" \
    -keyout "$RUN/server.key" -out "$RUN/server.crt" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$RUN/server.crt" > "$RUN/ca-bundle.crt"
export SSL_CERT_FILE=$RUN/ca-bundle.crt

# slapd on 127.0.0.1 in agent, ldap and ldaps.
mkdir "$RUN/ldap"
sed "s|@RUN@|$RUN|g" tests/ldap/slapd.conf > "$RUN/slapd.conf"
slapadd -f "$RUN/slapd.conf" -l tests/ldap/directory.ldif
ip netns exec agent slapd -d 0 -f "$RUN/slapd.conf" -h "ldap://127.0.0.1/ ldaps://127.0.0.1/" > "$RUN/slapd.log" 2>&1 &
PIDS="$PIDS $!"
export LDAPTLS_CACERT=$RUN/server.crt

# snmpd on UDP 161 and snmptrapd on UDP 162 in printer.
mkdir "$RUN/snmp"
ip netns exec printer env SNMP_PERSISTENT_DIR="$RUN/snmp" MIBS= snmpd -f -Lo -C -c tests/snmp/snmpd.conf udp:161 > "$RUN/snmpd.log" 2>&1 &
PIDS="$PIDS $!"
ip netns exec printer env SNMP_PERSISTENT_DIR="$RUN/snmp" MIBS= snmptrapd -f -Lo -C -c tests/snmp/snmptrapd.conf udp:162 > "$RUN/snmptrapd.log" 2>&1 &
PIDS="$PIDS $!"

# The printer's web pages in printer, on TCP 80 and 443.
ip netns exec printer env ASPNETCORE_Kestrel__Certificates__Default__Path="$RUN/server.crt" \
    ASPNETCORE_Kestrel__Certificates__Default__KeyPath="$RUN/server.key" \
    dotnet stubs/PrinterWeb/bin/Debug/net10.0/PrinterWeb.dll stubs/PrinterWeb/data "$RUN/printer-record" \
    http://10.77.0.2:80 https://10.77.0.2:443 > "$RUN/printer-web.log" 2>&1 &
PIDS="$PIDS $!"
export GALROTIX_PRINTER_RECORD=$RUN/printer-record

# The MPS server stand-in on 127.0.0.1:5080 in agent, with its own copy of the shipped answers.
cp -r stubs/MpsServer/data "$RUN/mps-data"
ip netns exec agent dotnet stubs/MpsServer/bin/Debug/net10.0/MpsServer.dll 5080 "$RUN/mps-data" "$RUN/mps-record" > "$RUN/mps.log" 2>&1 &
PIDS="$PIDS $!"
export GALROTIX_MPS_MONITORING_URL=http://127.0.0.1:5080/api/v2/mpsmonitoring
export GALROTIX_MPS_UPDATE_URL=http://127.0.0.1:5080/api/v2/mpsupdate
export GALROTIX_MPS_DATA=$RUN/mps-data GALROTIX_MPS_RECORD=$RUN/mps-record

for i in $(seq 50); do
    ip netns exec agent ldapsearch -x -H ldap://127.0.0.1 -b "" -s base >/dev/null 2>&1 &&
        ip netns exec agent snmpget -v2c -c public -t 0.2 -r 0 10.77.0.2 1.3.6.1.2.1.1.5.0 >/dev/null 2>&1 &&
        ip netns exec agent bash -c 'echo > /dev/tcp/127.0.0.1/5080 && echo > /dev/tcp/10.77.0.2/443' 2>/dev/null && break
    sleep 0.2
done

# "--shell [bash arguments]" gives a shell inside agent with all this running, instead of the tests.
if [ "${1:-}" = "--shell" ]; then
    shift
    ip netns exec agent bash "$@"
else
    ip netns exec agent dotnet test GalrotixMps.slnx --no-build "$@"
fi
