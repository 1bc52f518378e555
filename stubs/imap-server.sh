#!/bin/sh
# Stand-in for the wizard's IMAP server: Dovecot on localhost:993 (IMAPS), one test account
# olmtest / secret, mail kept under $IMAP_DIR (default /tmp/olm-imap).
# Usage: stubs/imap-server.sh [start|stop]   (start wipes the mail of an earlier run)
set -e
D=${IMAP_DIR:-/tmp/olm-imap}
if [ -f "$D/dovecot.conf" ]; then dovecot -c "$D/dovecot.conf" stop 2>/dev/null || true; sleep 1; fi
[ "$1" = stop ] && exit 0
rm -rf "$D" && mkdir -p "$D/mail" && chmod 755 "$D" && chown nobody:nogroup "$D/mail"
openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -days 365 -keyout "$D/key.pem" -out "$D/cert.pem" 2>/dev/null
# cert-sync drops a new certificate whose file name (the subject hash) an older one holds: remove that first
rm -f "$HOME/.config/.mono/new-certs/Trust/$(openssl x509 -subject_hash -noout -in "$D/cert.pem").0"
cert-sync --user "$D/cert.pem" >/dev/null
echo 'olmtest:{PLAIN}secret' > "$D/users"
cat > "$D/dovecot.conf" <<CONF
base_dir = $D/run
state_dir = $D/state
log_path = $D/dovecot.log
listen = 127.0.0.1
protocols = imap
ssl = required
ssl_cert = <$D/cert.pem
ssl_key = <$D/key.pem
service imap-login {
  inet_listener imap {
    port = 0
  }
  inet_listener imaps {
    port = 993
  }
}
passdb {
  driver = passwd-file
  args = scheme=PLAIN $D/users
}
userdb {
  driver = static
  args = uid=nobody gid=nogroup home=$D/mail/%u
}
mail_location = maildir:$D/mail/%u:LAYOUT=fs
namespace inbox {
  inbox = yes
  separator = /
}
CONF
dovecot -c "$D/dovecot.conf"
