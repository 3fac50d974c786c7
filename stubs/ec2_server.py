#!/usr/bin/env python3
"""Stand-in for Amazon EC2: moto's EC2 server on 127.0.0.1, optionally seeded with running instances.

usage: ec2_server.py PORT [SEED.json]
SEED.json: [{"name": "web", "windows": true, "key": "ops", "tags": {"env": "prod"}}, ...]
Prints "ready" once it answers; point the AWS SDK at it with AWS_ENDPOINT_URL_EC2=http://127.0.0.1:PORT.
"""
import json
import sys
import threading
import types

# moto's server imports flask_cors, which is not installed here; CORS is of no use on loopback.
sys.modules["flask_cors"] = types.SimpleNamespace(CORS=lambda *args, **kwargs: None)

import boto3  # noqa: E402
from moto.server import ThreadedMotoServer  # noqa: E402

port = int(sys.argv[1])
ThreadedMotoServer(ip_address="127.0.0.1", port=port, verbose=False).start()

if len(sys.argv) > 2:
    ec2 = boto3.client("ec2", region_name="us-east-1", endpoint_url=f"http://127.0.0.1:{port}",
                       aws_access_key_id="seed", aws_secret_access_key="seed")
    images = ec2.describe_images()["Images"]
    windows = next(i["ImageId"] for i in images if i.get("Platform") == "windows")
    linux = next(i["ImageId"] for i in images if not i.get("Platform"))
    with open(sys.argv[2]) as seed:
        instances = json.load(seed)
    keys = set()
    for instance in instances:
        tags = [{"Key": "Name", "Value": instance["name"]}]
        tags += [{"Key": key, "Value": value} for key, value in instance.get("tags", {}).items()]
        options = {}
        if instance.get("key"):
            if instance["key"] not in keys:
                ec2.create_key_pair(KeyName=instance["key"])
                keys.add(instance["key"])
            options["KeyName"] = instance["key"]
        ec2.run_instances(ImageId=windows if instance.get("windows") else linux, MinCount=1, MaxCount=1,
                          TagSpecifications=[{"ResourceType": "instance", "Tags": tags}], **options)

print("ready", flush=True)
threading.Event().wait()
