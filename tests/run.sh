#!/usr/bin/env bash
# Builds MaxNetLink and runs it as a user would: under its own Xvfb, with HOME set to a new folder,
# closing its message box with Return. Prints "N passed, N failed"; exits non-zero when one fails.
set -u
cd "$(dirname "$0")/.."
dotnet build src -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
exe=$PWD/src/bin/Debug/net48/MaxNetLink.exe
icon=$PWD/src/Properties/Square44x44Logo.targetsize-256.ico
passed=0 failed=0

# run DIR: starts the program in DIR/home with HOME pointing there, waits for its message box,
# presses Return and waits for the program to end. Its stderr goes to DIR/stderr; DIR/status holds
# "shown" once the box was found, and the exit code. A program still running after 30 s is killed.
run() {
  (cd "$1/home" && HOME=$1/home timeout 90 xvfb-run -a bash -c '
    mono "$0" 2>"$1/stderr" & pid=$!
    # Mono puts the UTF-8 title into WM_NAME, which xdotool reads as Latin-1: .* stands in for ü.
    shown=missing
    timeout 30 xdotool search --sync --name "^Installation Webverkn.*pfung MAX\.NET$" >/dev/null &&
      xdotool key Return && shown=shown
    for i in $(seq 300); do kill -0 $pid 2>/dev/null || break; sleep 0.1; done
    kill $pid 2>/dev/null; wait $pid; echo "$shown $?" >"$1/status"' "$exe" "$1")
}

# The install: the icon lands in Pictures, the shortcut replaces the stale one on the Desktop,
# and the shell is asked to refresh.
test_install() {
  local t h; t=$(mktemp -d); h=$t/home
  mkdir -p "$h/Pictures" "$h/Desktop"
  printf '[InternetShortcut]\nURL=https://old.example/\n' >"$h/Desktop/MAX.NET.url"
  run "$t"
  cmp "$icon" "$h/Pictures/MAX.NET.ico" &&
    diff <(printf '%s\n' '[InternetShortcut]' 'URL=https://portal.example/' 'IconIndex=0' \
      "IconFile=$h/Pictures/MAX.NET.ico") "$h/Desktop/MAX.NET.url" &&
    grep -q 'SendMessageTimeout hWnd=0xffff msg=0x1a lParam="Environment"' "$t/stderr" &&
    grep -q 'SHChangeNotify event=0x8000000 flags=0x1000' "$t/stderr" &&
    [ "$(cat "$t/status")" = "shown 0" ]
}

# A failing step: with no Pictures folder the icon can't be written, so nothing is installed and
# no refresh is sent; the program ends once its error message is closed.
test_failing_step() {
  local t h; t=$(mktemp -d); h=$t/home
  mkdir -p "$h/Desktop"
  run "$t"
  [ -z "$(find "$t" -name 'MAX.NET.*')" ] &&
    ! grep -qE 'SendMessageTimeout|SHChangeNotify' "$t/stderr" &&
    [ "$(cat "$t/status")" = "shown 0" ]
}

for name in test_install test_failing_step; do
  if $name; then passed=$((passed + 1)); echo "ok: $name"
  else failed=$((failed + 1)); echo "FAIL: $name"; fi
done
echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
