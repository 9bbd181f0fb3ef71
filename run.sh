#!/usr/bin/env bash
# bash run.sh test  : installs and starts what is needed (MariaDB, wkhtmltopdf, fonts-nanum,
#                     poppler-utils), loads src/schema.sql afresh, builds and runs the tests.
# bash run.sh start : the SMS relay and Kakao API stand-ins, then the program on http://127.0.0.1:5000.
set -euo pipefail
cd "$(dirname "$0")"

setup() {
  if ! command -v mariadbd >/dev/null || ! command -v wkhtmltopdf >/dev/null \
     || ! command -v pdftotext >/dev/null || [ ! -d /usr/share/fonts/truetype/nanum ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server wkhtmltopdf fonts-nanum poppler-utils >/dev/null
  fi
  mariadb-admin ping --silent 2>/dev/null || service mariadb start >/dev/null
  mariadb -e "CREATE USER IF NOT EXISTS 'point'@'localhost' IDENTIFIED BY 'point';
    CREATE USER IF NOT EXISTS 'point'@'127.0.0.1' IDENTIFIED BY 'point';
    GRANT ALL ON PointSMS.* TO 'point'@'localhost', 'point'@'127.0.0.1';
    GRANT ALL ON PointShop.* TO 'point'@'localhost', 'point'@'127.0.0.1';"
}

case "${1:-}" in
  test)
    setup
    mariadb < src/schema.sql
    # The tests' rows are encrypted under the tests' own keys, so the start gets the schema afresh.
    status=0; dotnet test Point.slnx || status=$?
    mariadb < src/schema.sql
    exit $status
    ;;
  start)
    setup
    mariadb -e "USE PointSMS" 2>/dev/null || mariadb < src/schema.sql
    dotnet build Point.slnx
    trap 'kill 0' EXIT
    dotnet stubs/SmsRelay/bin/Debug/net10.0/SmsRelay.dll &
    dotnet stubs/KakaoApi/bin/Debug/net10.0/KakaoApi.dll --urls http://127.0.0.1:5100 &
    cd src && dotnet bin/Debug/net10.0/Point.MVC6.dll --urls http://127.0.0.1:5000 --KakaoApi http://127.0.0.1:5100/api/
    ;;
  *)
    echo "usage: bash run.sh test|start" >&2
    exit 2
    ;;
esac
