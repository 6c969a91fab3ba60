#!/usr/bin/env bash
# Test IMAP server for the mail capture tests (tests/MailTests.cs): a throwaway dovecot on
# 127.0.0.1, plain IMAP on 10143 and IMAP over SSL on 10993 with a self-signed certificate for
# 127.0.0.1. Any user name signs in with the password "fbtest-pass"; each user gets an empty
# Maildir, which the tests fill over IMAP. Needs the Debian package dovecot-imapd (and openssl).
# Installs nothing; a second run stops the previous instance first.
set -euo pipefail

BASE="${FB_DOVECOT_DIR:-/tmp/fb-dovecot}"
PORT_PLAIN="${FB_DOVECOT_PORT:-10143}"
PORT_SSL="${FB_DOVECOT_SSL_PORT:-10993}"
DOVECOT="$(command -v dovecot || echo /usr/sbin/dovecot)"
[ -x "$DOVECOT" ] || { echo "dovecot not found: install dovecot-imapd" >&2; exit 1; }

listening() { (exec 3<>/dev/tcp/127.0.0.1/"$1") 2>/dev/null; }
if [ -f "$BASE/run/master.pid" ]; then
    kill "$(cat "$BASE/run/master.pid")" 2>/dev/null || true
    for _ in $(seq 50); do listening "$PORT_PLAIN" || listening "$PORT_SSL" || break; sleep 0.1; done
fi
rm -rf "$BASE"
mkdir -p "$BASE/run" "$BASE/mail" "$BASE/ssl"

openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=127.0.0.1" \
    -addext "subjectAltName=DNS:127.0.0.1,IP:127.0.0.1,DNS:localhost" \
    -keyout "$BASE/ssl/key.pem" -out "$BASE/ssl/cert.pem" 2>/dev/null
chmod 600 "$BASE/ssl/key.pem"

# Dovecot refuses mail access as root, so root hands the mailboxes to its own "dovecot" user.
USR="$(id -un)"
[ "$(id -u)" = 0 ] && USR=dovecot
GRP="$(id -gn "$USR")"
chown "$USR:$GRP" "$BASE/mail"
cat > "$BASE/dovecot.conf" <<CONF
base_dir = $BASE/run
state_dir = $BASE/run
instance_name = fb-dovecot-test
protocols = imap
listen = 127.0.0.1
log_path = $BASE/dovecot.log
ssl = yes
ssl_cert = <$BASE/ssl/cert.pem
ssl_key = <$BASE/ssl/key.pem
disable_plaintext_auth = no
auth_mechanisms = plain login
auth_failure_delay = 0
first_valid_uid = 1
mail_location = maildir:$BASE/mail/%u
passdb {
  driver = static
  args = password=fbtest-pass
}
userdb {
  driver = static
  args = uid=$USR gid=$GRP home=$BASE/mail/%u
}
namespace inbox {
  inbox = yes
  separator = /
  mailbox Sent {
    auto = create
  }
  mailbox Drafts {
    auto = create
  }
}
service imap-login {
  chroot =
  inet_listener imap {
    address = 127.0.0.1
    port = $PORT_PLAIN
  }
  inet_listener imaps {
    address = 127.0.0.1
    port = $PORT_SSL
    ssl = yes
  }
}
# No growing delay after failed sign-ins (the auth penalty), so wrong-password tests stay fast.
service anvil {
  chroot =
  unix_listener anvil-auth-penalty {
    mode = 0
  }
}
CONF

# The daemon keeps no standard handle of the caller open; its messages go to the log.
"$DOVECOT" -c "$BASE/dovecot.conf" </dev/null >>"$BASE/dovecot.log" 2>&1 || { cat "$BASE/dovecot.log" >&2; exit 1; }
for _ in $(seq 50); do
    listening "$PORT_PLAIN" && listening "$PORT_SSL" && break
    sleep 0.1
done
listening "$PORT_PLAIN" && listening "$PORT_SSL" || { cat "$BASE/dovecot.log" >&2; exit 1; }
echo "dovecot on 127.0.0.1:$PORT_PLAIN (plain) and :$PORT_SSL (SSL), pid $(cat "$BASE/run/master.pid")"
