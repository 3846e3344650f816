#!/usr/bin/env bash
# Starts one of the programs here, as PLAN.md describes: under Mono, with the working folder
# work/ holding the D:\ and C:\ trees the programs expect, and the stand-ins of stubs/.
#   ./run.sh build                    build everything (dotnet build BackEnd.slnx)
#   ./run.sh test                     build everything and run all tests
#   ./run.sh RightFix <folder>        001 (console)
#   ./run.sh Ordnernamen_Bereinigung  002 (WinForms; under Xvfb when there is no DISPLAY)
#   ./run.sh Rechte_Bereinigung       018 (WinForms; under Xvfb when there is no DISPLAY)
#   ./run.sh spfarm <command> ...     the SharePoint stand-in's command line (./run.sh spfarm for its usage)
#   ./run.sh services                 the service stack: the directory (slapd), nginx with TLS, the
#                                     005 WCF services (https://services.example:43123/Services/*.svc)
#                                     and the client PC agent stand-in, the 015 Web API
#                                     (https://service.example:43000/)
set -e
here=$(cd "$(dirname "$0")" && pwd)
export WINDRIVES=${WINDRIVES:-$here/work}
export PATH=$here/stubs/bin:$PATH
# The SharePoint stand-in's farm, filled from the site content file when empty.
# Receivers and features are loaded from the parts' build folders.
export SHAREPOINT_FARM=${SHAREPOINT_FARM:-$WINDRIVES/farm} SHAREPOINT_CONTENT=$here/sharepoint/SiteContent.json
# (SHAREPOINT_BIN is set once the parts are built: see bins.)
# The NTFS rights stand-in's store: each path's owner and rules.
export NTFS_RIGHTS=${NTFS_RIGHTS:-$WINDRIVES/ntfs-rights.txt}
bins() { export SHAREPOINT_BIN=${SHAREPOINT_BIN:-$(printf '%s:' "$here"/0*/bin/Debug)}; }

setup() {
    mkdir -p "$WINDRIVES"/D:/MLData/Benutzer/{Schueler,Lehrer} "$WINDRIVES"/D:/MLData/Tausch/_Projekte \
        "$WINDRIVES"/D:/obvoTix/{Apps,Firewall,SKTools/Ordnernamen-Bereinigung,Logs/Rechte-Bereinigung} "$WINDRIVES"/D:/Skripte/Tools \
        "$WINDRIVES"/D:/{ZuLang,tmp} "$WINDRIVES"/C:/tmp "$WINDRIVES"/D:/obvoTix/_api \
        "$WINDRIVES"/DC01/netlogon/obvoTix_3.0/Skripte/Lokaler_Administrator
    # The deployment server's accounts (its stand-in checks no password).
    for account in adminuser administrator; do
        [ -e "$WINDRIVES/D:/obvoTix/_api/opsi.$account.txt" ] || echo "stand-in" > "$WINDRIVES/D:/obvoTix/_api/opsi.$account.txt"
    done
    # 015's databases (SQLite stands in for SQL Server), made from its schema when missing.
    mkdir -p "$WINDRIVES/db" && ln -sfn "$WINDRIVES/db" "$here/015_obvoTixService/App_Data"
    for db in exams jobs sharefiles; do sqlite3 "$WINDRIVES/db/$db.db" < "$here/015_obvoTixService/Schema.sql"; done
    gcc -shared -fPIC -O2 -o "$WINDRIVES/winpath.so" "$here/stubs/winpath/winpath.c" -ldl
    # PowerShell, which the powershell.exe stand-in hands its command to: the .NET tool (7.7.0 fails here).
    [ -x "$WINDRIVES/tools/pwsh" ] || dotnet tool install PowerShell --version 7.6.10 --tool-path "$WINDRIVES/tools" >/dev/null
    ln -sf "$here/stubs/bin/SetACL.exe" "$WINDRIVES/D:/Skripte/Tools/SetACL.exe"
    ln -sf "$here/018_RechteBereinigung/Rechte-Bereinigung.ps1" "$WINDRIVES/D:/Skripte/Rechte-Bereinigung.ps1"
    for exe in "$here"/0*/bin/Debug/*.exe; do ln -sf "$exe" "$WINDRIVES/D:/obvoTix/Apps/"; done
    # Mono's Process.Start reads a started program's path D:\X as /X: the folders programs are started from.
    for dir in Skripte obvoTix; do ln -sfn "$WINDRIVES/D:/$dir" "/$dir"; done
    # The domain controller's netlogon share \\DC01\netlogon reads as /DC01/netlogon.
    ln -sfn "$WINDRIVES/DC01" /DC01
}

# Host names the code names, on this machine.
hosts="services.example coreservice.example service.example server.example intranet.example dc01 sp01 mysites arbeitsbereiche exam-portal.example portal.example logserver.example clients.example schulkonsole klassenarbeiten meineschule"

services() {
    bins
    setup
    grep -q "obvoTix stand-ins" /etc/hosts || echo "127.0.0.1 $hosts # obvoTix stand-ins" >> /etc/hosts
    "$here/stubs/ldap/start.sh" "${LDAP_DATA:-$WINDRIVES/ldap}"
    tls="$WINDRIVES/tls"
    if [ ! -e "$tls/cert.pem" ]; then
        mkdir -p "$tls"
        openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/O=obvoTix stand-in $(date +%s)/CN=services.example" \
            -addext "subjectAltName=$(printf 'DNS:%s,' $hosts | sed 's/,$//')" \
            -keyout "$tls/key.pem" -out "$tls/cert.pem" 2>/dev/null
    fi
    # Mono's trust store becomes the system's CAs plus this certificate.
    cat /etc/ssl/certs/ca-certificates.crt "$tls/cert.pem" > "$tls/trust.pem" 2>/dev/null || cp "$tls/cert.pem" "$tls/trust.pem"
    cert-sync --quiet "$tls/trust.pem"
    pkill -f "fastcgi-mono-server4.exe" || true
    pkill -f "ClientAgent.exe" || true
    pkill -f "stubs/sqlserver/sqlserver.py" || true
    nohup python3 "$here/stubs/sqlserver/sqlserver.py" > "$WINDRIVES/sqlserver.out" 2>&1 &
    nohup mono "$here/stubs/ClientAgent/bin/Debug/ClientAgent.exe" "$WINDRIVES/clientagent.log" > "$WINDRIVES/clientagent.out" 2>&1 &
    # Each site: its folder, the port its FastCGI server listens on, the port nginx serves it on.
    # The SharePoint stand-in's site (sp01:443 and the other SharePoint hosts) runs the stand-in and the
    # parts' application pages: each part's Layouts folder is served under _layouts/15, its assemblies from bin.
    spsite="$here/stubs/SharePoint/site"
    rm -rf "$spsite/bin" "$spsite/_layouts" && mkdir -p "$spsite/bin" "$spsite/_layouts/15"
    for layouts in "$here"/0*/Layouts; do
        [ -d "$layouts" ] || continue
        ln -sf "$(dirname "$layouts")"/bin/Debug/*.dll "$spsite/bin/"
        cp -rs "$layouts"/. "$spsite/_layouts/15/"
    done
    ln -sf "$here"/stubs/SharePoint/bin/Debug/* "$spsite/bin/"
    sites="005_obvoTixDirectoryService:9005:43123 015_obvoTixService:9015:43000 stubs/SharePoint/site:9443:443"
    servers=""
    for site in $sites; do
        IFS=: read -r folder fastcgi port <<< "$site"
        log=${folder//\//_}
        MONO_EVENTLOG_TYPE="local:$WINDRIVES/eventlog" LD_PRELOAD="$WINDRIVES/winpath.so" POWERSHELL_LOG="$WINDRIVES/powershell.log" SETACL_LOG="$WINDRIVES/SetACL.log" \
            nohup fastcgi-mono-server4 --applications="/:$here/$folder" --socket="tcp:127.0.0.1:$fastcgi" \
            --logfile="$WINDRIVES/$log.log" --loglevels=Standard > "$WINDRIVES/$log.out" 2>&1 &
        servers="$servers
    server {
        listen 127.0.0.1:$port ssl;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO \"\";
            fastcgi_pass 127.0.0.1:$fastcgi;
            fastcgi_read_timeout 900s;
        }
    }"
    done
    cat > "$WINDRIVES/nginx.conf" <<CONF
pid $WINDRIVES/nginx.pid;
error_log $WINDRIVES/nginx-error.log;
events {}
http {
    access_log $WINDRIVES/nginx-access.log;
    client_max_body_size 200m;
    ssl_certificate $tls/cert.pem;
    ssl_certificate_key $tls/key.pem;
$servers
}
CONF
    pkill -f "nginx -c .*/nginx.conf" && sleep 1 || true
    nginx -c "$WINDRIVES/nginx.conf"
}

case "$1" in
    services) services ;;
    build) dotnet build "$here/BackEnd.slnx" ;;
    setup) setup ;;
    test)
        dotnet build "$here/BackEnd.slnx"
        bins
        export SHAREPOINT_FARM=$WINDRIVES/testfarm LDAP_DATA=$WINDRIVES/testldap NTFS_RIGHTS=$WINDRIVES/test-ntfs-rights.txt
        rm -rf "$SHAREPOINT_FARM" "$LDAP_DATA" "$WINDRIVES/db" "$NTFS_RIGHTS" "$WINDRIVES/D:/MLData"
        services
        LD_PRELOAD="$WINDRIVES/winpath.so" xvfb-run -a dotnet test --no-build "$here/BackEnd.slnx"
        ;;
    *)
        bins
        setup
        program=$1; shift
        exe=$(ls "$here"/0*/bin/Debug/"$program".exe "$here"/stubs/*/*/bin/Debug/"$program".exe 2>/dev/null | head -1)
        run=(env LD_PRELOAD="$WINDRIVES/winpath.so" mono "$exe" "$@")
        if [ -z "$DISPLAY" ] && grep -q WinExe "$(dirname "$(dirname "$(dirname "$exe")")")"/*.csproj; then
            run=(xvfb-run -a "${run[@]}")
        fi
        exec "${run[@]}"
        ;;
esac
