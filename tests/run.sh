#!/usr/bin/env bash
# Installs what is missing, builds the whole solution and runs the tests, with vsftpd serving
# tests/ftp on 127.0.0.1 for the Update from Server tests.
set -euo pipefail
cd "$(dirname "$0")/.."
need=()
command -v gcc >/dev/null || need+=(gcc)
[ -x /usr/sbin/vsftpd ] || need+=(vsftpd)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi

export FLASHBIOS_FTP_PORT=${FLASHBIOS_FTP_PORT:-2121}
run=$(mktemp -d)
mkdir -p "$run/empty"
cat > "$run/vsftpd.conf" <<CONF
listen=YES
listen_address=127.0.0.1
listen_port=$FLASHBIOS_FTP_PORT
background=NO
anonymous_enable=YES
no_anon_password=YES
anon_root=$PWD/tests/ftp
local_enable=NO
write_enable=NO
port_enable=YES
connect_from_port_20=NO
pasv_enable=YES
seccomp_sandbox=NO
secure_chroot_dir=$run/empty
xferlog_enable=NO
CONF
/usr/sbin/vsftpd "$run/vsftpd.conf" &
ftp=$!
trap 'kill $ftp 2>/dev/null || true; rm -rf "$run"' EXIT

dotnet build FlashBios.sln
dotnet test tests/fblib.Tests.csproj --no-build
