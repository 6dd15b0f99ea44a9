#!/bin/bash
# Applies the resource files that the step wrote beside this script, in dependency order.
set -e
for file in feedsecrets.yml secret.yml configmap.yml customresource.yml deployment.yml service.yml ingress.yml; do
  if [[ -f "$file" ]]; then
    echo "Applying $file"
    kubectl apply -f "$file"
  fi
done
