#!/usr/bin/env bash
# Runs a command beside the stand-ins for AWS on this machine, and stops them when it ends:
#  - moto_server (STS and DynamoDB, with the table TouchLessAuth) on 127.0.0.1:5000, which the
#    kiosk's AWS SDK clients reach through AWS_ENDPOINT_URL;
#  - stubs/AwsIot (AWS IoT Core) on wss://localhost:8443/mqtt, whose self-signed certificate the
#    clients trust through SSL_CERT_FILE.
# KIOSK_SCREEN, unless set, names the image that the device stand-in shows as the main screen.
set -u
root=$(cd "$(dirname "$0")" && pwd)
state=$(mktemp -d)
pids=()
stop() {
    [ ${#pids[@]} -eq 0 ] || kill "${pids[@]}" 2>/dev/null
    wait 2>/dev/null
    rm -rf "$state"
}
trap stop EXIT

export AWS_ENDPOINT_URL=http://127.0.0.1:5000
export KIOSK_SCREEN="${KIOSK_SCREEN:-$root/src/Configs/Home.png}"

dotnet build "$root/stubs/AwsIot" -v q -nologo >"$state/build.log" 2>&1 || { cat "$state/build.log"; exit 1; }
moto_server -H 127.0.0.1 -p 5000 >"$state/moto.log" 2>&1 &
pids+=($!)
dotnet "$root/stubs/AwsIot/bin/Debug/net10.0/AwsIot.dll" "$state/localhost.pem" >"$state/awsiot.log" 2>&1 &
pids+=($!)

for _ in $(seq 60); do
    [ -s "$state/localhost.pem" ] && curl -sf -o /dev/null --cacert "$state/localhost.pem" https://localhost:8443/ &&
        curl -sf -o /dev/null "$AWS_ENDPOINT_URL/moto-api/" && break
    sleep 1
done
# The system's trusted certificates stay trusted beside the stand-in's own.
cat /etc/ssl/certs/ca-certificates.crt "$state/localhost.pem" >"$state/ca.pem"
export SSL_CERT_FILE="$state/ca.pem"
AWS_ACCESS_KEY_ID=stand-in AWS_SECRET_ACCESS_KEY=stand-in aws dynamodb create-table --region us-east-1 \
    --table-name TouchLessAuth --attribute-definitions AttributeName=UniqueId,AttributeType=S \
    --key-schema AttributeName=UniqueId,KeyType=HASH --billing-mode PAY_PER_REQUEST >/dev/null || exit 1

"$@"
