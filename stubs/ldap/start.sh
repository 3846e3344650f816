#!/usr/bin/env bash
# Stand-in for the school's Active Directory (not part of the product): OpenLDAP slapd on
# 127.0.0.1:${LDAP_PORT:-389} with AD's classes (ad.schema), the memberOf overlay and the OU tree
# of base.ldif, in the data folder $1 (made anew with "fresh" as $2).
#   stubs/ldap/start.sh <data folder> [fresh]
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=$1
port=${LDAP_PORT:-389}
password=${LDAP_ADMIN_PASSWORD:-obvotix}
base=dc=musterschule,dc=schule,dc=obvotix

pkill -x slapd 2>/dev/null && sleep 1 || true
[ "$2" = fresh ] && rm -rf "$data"
mkdir -p "$data/db"
cat > "$data/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/ad.schema
modulepath /usr/lib/ldap
moduleload back_mdb
moduleload memberof
moduleload refint
pidfile $data/slapd.pid
database mdb
suffix "$base"
rootdn "cn=admin,$base"
rootpw $password
directory $data/db
maxsize 104857600
index objectClass eq
index cn,sAMAccountName eq,sub
overlay memberof
memberof-group-oc group
memberof-member-ad member
memberof-memberof-ad memberOf
memberof-refint TRUE
overlay refint
refint_attributes member
CONF
first=$([ -e "$data/db/data.mdb" ] || echo yes)
slapd -f "$data/slapd.conf" -h "ldap://127.0.0.1:$port/"
for i in $(seq 50); do ldapsearch -x -H "ldap://127.0.0.1:$port" -b "" -s base >/dev/null 2>&1 && break; sleep 0.2; done
if [ -n "$first" ]; then
    ldapadd -x -H "ldap://127.0.0.1:$port" -D "cn=admin,$base" -w "$password" -f "$here/base.ldif" >/dev/null
fi
