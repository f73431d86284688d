#!/usr/bin/env bash
# Smoke run (CI): starts the program against the stand-ins (stubs/run.sh) on a private Xvfb with a fresh account, takes
# onboarding to the dashboard with xdotool clicks and checks that the dashboard came up. It waits on the program's log,
# the stand-in server's /test endpoints and screenshots, not on fixed sleeps, and clicks again when a click had no effect.
# Needs Xvfb, xdotool, ImageMagick, curl, python3. SMOKE_DISPLAY (:97), SMOKE_PORT (18140: accounts; +1 ai, +2 calls),
# SMOKE_OUT (/tmp/ixvotia-smoke: logs and a screenshot per step). Exits non-zero when a step or the end check fails.
set -euo pipefail
cd "$(dirname "$0")/.."
D=${SMOKE_DISPLAY:-:97} P=${SMOKE_PORT:-18140} OUT=${SMOKE_OUT:-/tmp/ixvotia-smoke}
PHONE=2025550143 E164=+12025550143
rm -rf "$OUT"; mkdir -p "$OUT/home/run"; chmod 700 "$OUT/home/run"
LOG=$OUT/home/.local/share/IxvoTia/Release/log.txt
export DISPLAY=$D

cleanup() {
  local status=$?
  if [ -n "${app:-}" ]; then  # run.sh, the server and the program share one process group
    kill -- -"$app" 2>/dev/null || true
    for _ in $(seq 50); do kill -0 -- -"$app" 2>/dev/null || break; sleep 0.2; done
    kill -9 -- -"$app" 2>/dev/null || true
  fi
  [ -z "${xvfb:-}" ] || kill "$xvfb" 2>/dev/null || true
  wait 2>/dev/null || true
  if [ "$status" != 0 ]; then
    echo "smoke: FAILED (screenshots and logs in $OUT)" >&2
    tail -n 30 "$OUT/app.log" "$LOG" >&2 2>/dev/null || true
  fi
}
trap cleanup EXIT; trap "exit 1" INT TERM
fail() { echo "smoke: $*" >&2; exit 1; }
say() { echo "smoke: [${SECONDS}s] $*"; }

# Waits up to $1 seconds for the command to succeed.
until_ok() { local end=$((SECONDS + $1)); shift; until "$@"; do ((SECONDS < end)) || return 1; sleep 0.5; done; }

shot() { import -window root "$OUT/$1.png"; }
pixels() {  # how many pixels differ
  compare -metric AE -fuzz 10% "$OUT/$1.png" "$OUT/$2.png" null: 2>&1 | awk '{ printf "%d", $1 }' || true
}
changed() { shot now; [ "$(pixels before now)" -gt "${1:-5000}" ]; }  # a new screen (default) or typed text (100)
typed() { changed 100; }
# Waits until the screen stays still (a blinking caret aside) for a second, at most about a minute.
settle() {
  shot s0
  for _ in $(seq 60); do
    sleep 1; shot s1; [ "$(pixels s0 s1)" -lt 100 ] && return 0; mv "$OUT/s1.png" "$OUT/s0.png"
  done
}
# The pointer then rests in the window's bare corner: no hover stays on screen, and the keys still go to the window.
click() { xdotool mousemove "$1" "$2" click 1 mousemove 1350 870; }
typein() { xdotool type --delay 60 "$1"; }
field() { click "$1" "$2"; sleep 0.3; xdotool key ctrl+a; typein "$3"; }  # a retry types over, not after, the text

api() { curl -sf "http://127.0.0.1:$P/test/$1"; }
py() { python3 -c "import json,sys; d=json.load(sys.stdin); $1"; }
code() { api verificationCodes | py "print(next(c['code'] for c in d['verificationCodes'] if c['phoneNumber'] == '$E164'))"; }
account() { api accounts | py "assert any(a['phoneNumber'] == '$E164' for a in d)"; }
user() { api "user?phoneNumber=%2B${E164#+}" | py "assert $1"; }
logged() { grep -qF "$1" "$LOG" 2>/dev/null; }

settled() { "$@" && settle && "$@"; }  # CHECK holds, and still holds once the screen is still (not a passing flash)

# step NAME CHECK ACTION...: does ACTION and waits up to 45 s for CHECK (which may compare the screen with the one before
# ACTION); when CHECK fails while the screen still shows what it did before, does ACTION again (3 tries in all).
step() {
  local name=$1 check=$2; shift 2
  for try in 1 2 3; do
    shot before; "$@"
    if until_ok 45 settled $check; then cp "$OUT/s1.png" "$OUT/$name.png"; say "$name"; return 0; fi
    shot now; [ "$(pixels before now)" -lt 100 ] || fail "$name: the screen changed but not as expected (see $OUT/now.png)"
    say "$name: no effect, again ($try)"
  done
  fail "$name: no effect after 3 tries"
}

sms_sent() { code >/dev/null 2>&1 && changed; }
signed_in() { account >/dev/null 2>&1 && changed; }
onboarded() { user "d['name'] == 'Test User'" 2>/dev/null && changed; }
finished() { user "d['body']['acquisition']['source']" 2>/dev/null && logged "[ Pond Complete ]"; }
shown() { shot now; [ "$(convert "$OUT/now.png" -format %k info:)" -ge 50 ]; }  # more than a blank window's colours

# 1600x1000: the 1280x860 window (at 80,20 with no window manager) fits whole.
Xvfb "$D" -screen 0 1600x1000x24 -nolisten tcp >"$OUT/xvfb.log" 2>&1 & xvfb=$!
until_ok 20 xdpyinfo >/dev/null 2>&1 || fail "Xvfb $D did not come up"
kill -0 "$xvfb" 2>/dev/null || fail "Xvfb $D did not start (display taken?)"
# Own XDG dirs: a fresh account, and no other running copy (one per XDG_RUNTIME_DIR) takes this start over. HOME stays,
# so run.sh's builds keep the NuGet package folder.
XDG_CONFIG_HOME=$OUT/home/.config XDG_DATA_HOME=$OUT/home/.local/share XDG_RUNTIME_DIR=$OUT/home/run \
  VK_ICD_FILENAMES=/nonexistent.json ACCOUNTS_PORT=$P AI_PORT=$((P + 1)) CALLS_PORT=$((P + 2)) \
  setsid stubs/run.sh >"$OUT/app.log" 2>&1 & app=$!

until_ok 300 logged "[ Show Onboarding ]" || fail "the boot pond never reached Show Onboarding"
until_ok 120 shown || fail "the onboarding window stayed blank"
settle; cp "$OUT/s1.png" "$OUT/o1.png"; say "onboarding is up"

step phone changed click 719 327                          # Continue with Phone
step phone-typed typed field 767 255 "$PHONE"
step code sms_sent click 719 400                        # Next: the stand-in sends an SMS code
step code-typed typed typein "$(code)"
step email signed_in click 719 391                        # Next: signs in, the account is made
step email-typed typed field 719 193 tester@example.com
step name changed click 719 307                           # Continue
step name-typed typed field 720 255 "Test User"
step assistant onboarded click 719 391                    # Next: onboardUser
step number changed click 719 472                         # Continue with the suggested assistant name
step notifications changed click 719 419                  # Next
step outbound changed click 720 346                       # Continue: notifications are on (run.sh's session bus)
step plan changed click 720 316                           # Set up later
step heard changed click 513 433                          # Free Trial: Continue
step heard-chosen typed click 653 269                     # an answer
step dashboard finished click 719 467                     # Finish: the boot pond goes on and completes

# The dashboard came up: the pond loaded the user interface, the server has the onboarded account, the screen shows it.
sed -n '/Pond Complete/,$p' "$LOG" | sed -n '/Succeeded/,/Failed/p' | grep -q -- '- Load User Interface' \
  || fail "the boot pond did not load the user interface"
user "d['name'] == 'Test User' and d['body']['acquisition']['source']" || fail "the server has no onboarded account"
shown && [ "$(pixels heard-chosen dashboard)" -gt 5000 ] || fail "no dashboard on screen (see $OUT/dashboard.png)"
say "OK: the dashboard came up"
